/*
 * View model for the confirmation dialog shown before connecting to a chosen target, which may be
 * a server configuration, a city or a server. SetTarget must be called first: it stores the target
 * in one of three fields, clears the others, and builds the dialog message. SelectedLocation and
 * ConnectParameter read those fields back. DismissAndConnectCommand closes the modal view and
 * passes ConnectParameter to ConnectSpecificCommand, which it resolves through the service
 * locator.
 */
using System;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using CommonServiceLocator;

namespace CyviNor.Client.ViewModel.Element {
    public class ConnectDialogViewModel : ViewModelBase {
        #region Member Variables

        /// <summary>
        /// At most one of these three fields is non-null at a time, because SetTarget resets all of
        /// them before setting one.
        /// </summary>
        private ZALNEVEL.Data.Entity.ServerConfiguration m_targetConfiguration;
        private ZALNEVEL.Data.Entity.Server m_targetServer;
        private ZALNEVEL.Data.Entity.City m_targetCity;

        private string m_dialogTitle;
        private string m_dialogMessage;

        #endregion

        #region Command Bindings

        public ICommand CloseModal { get; internal set; }

        public ICommand DismissAndConnectCommand { get; internal set; }

        #endregion

        #region Public Properties

        /// <summary>
        /// Returns whichever target is set. It is null if SetTarget was never called, or if it was
        /// given an object of none of the three types.
        /// </summary>
        public object ConnectParameter {
            get {
                if (m_targetServer != null) {
                    return m_targetServer;
                }
                else if (m_targetConfiguration != null) {
                    return m_targetConfiguration;
                }
                else if (m_targetCity != null) {
                    return m_targetCity;
                }
                return null;
            }
        }

        public ZALNEVEL.Data.Entity.ServerConfiguration Configuration {
            get {
                return m_targetConfiguration;
            }
        }

        /// <summary>
        /// Formats the location as "City, Country". For a server or configuration target it walks
        /// the navigation chain down to the city, and throws if any link in that chain is null.
        /// </summary>
        public string SelectedLocation {
            get {
                if (m_targetCity != null) {
                    return $"{m_targetCity.Name}, {m_targetCity.Country.Name}";
                } else if (m_targetServer != null) {
                    return $"{m_targetServer.City.Name}, {m_targetServer.City.Country.Name}";
                } else if (m_targetConfiguration != null) {
                    return $"{m_targetConfiguration.Server.City.Name}, {m_targetConfiguration.Server.City.Country.Name}";
                } else {
                    return string.Empty;
                }
            }
        }

        public string DialogTitle {
            get => m_dialogTitle;
            set {
                m_dialogTitle = value;
                RaisePropertyChanged(nameof(DialogTitle));
            }
        }

        public string DialogMessage {
            get => m_dialogMessage;
            set {
                m_dialogMessage = value;
                RaisePropertyChanged(nameof(DialogMessage));
            }
        }

        #endregion

        #region Constructor

        public ConnectDialogViewModel() {

            CloseModal = new RelayCommand(CloseModalExecute);

            DismissAndConnectCommand = new RelayCommand(DismissAndConnectCommandExecute);
        }

        #endregion

        #region Command Functions

        public void SetTarget(object target) {
            m_targetServer = null;
            m_targetCity = null;
            m_targetConfiguration = null;

            // An object of another type leaves all three fields null. ConnectParameter is then
            // null, and the message falls back to the generic connect text with an empty location.
            if (target is ZALNEVEL.Data.Entity.ServerConfiguration) {
                m_targetConfiguration = target as ZALNEVEL.Data.Entity.ServerConfiguration;
            } else if (target is ZALNEVEL.Data.Entity.City) {
                m_targetCity = target as ZALNEVEL.Data.Entity.City;
            } else if (target is ZALNEVEL.Data.Entity.Server) {
                m_targetServer = target as ZALNEVEL.Data.Entity.Server;
            }

            SetDialogMessage(target);
        }

        private void SetDialogMessage(object target) {
            if (target is ZALNEVEL.Data.Entity.Server) {
                var server = (ZALNEVEL.Data.Entity.Server)target;
                // DateTime.MinValue marks a server with no maintenance scheduled. Example:
                // maintenance at 14:00 with the clock at 10:30 gives 3.5 hours, which lies in the
                // (0, 6] window and shows the maintenance text. A date already past gives a
                // negative span and is ignored.
                var timeUntilMaintenance = server.ScheduledMaintenanceDate == DateTime.MinValue ? (TimeSpan?)null : server.ScheduledMaintenanceDate - DateTime.Now;

                if (timeUntilMaintenance != null && ((TimeSpan)timeUntilMaintenance).TotalHours > 0 && ((TimeSpan)timeUntilMaintenance).TotalHours <= 6) {
                    DialogMessage = CyviNor.Client.Resources.Strings.MAINTENANCE_SOON_TEXT;
                } else if (server.Capacity >= 85) {
                    DialogMessage =  CyviNor.Client.Resources.Strings.LOAD_DIALOG_TEXT;
                } else {
                    DialogMessage = string.Format(CyviNor.Client.Resources.Strings.CONNECT_DIALOG_TEXT, SelectedLocation);
                }
            } else {
                DialogMessage = string.Format(CyviNor.Client.Resources.Strings.CONNECT_DIALOG_TEXT, SelectedLocation);
            }
        }

        /// <summary>
        /// The target comes from ConnectParameter, so SetTarget must have run first; otherwise null
        /// is passed to the connect command.
        /// </summary>
        public void DismissAndConnectCommandExecute( ) {

            ((Views.IMainWindow)Application.Current?.MainWindow)?.DismissModalView();

            ServiceLocator.Current.GetInstance<Command.ConnectSpecificCommand>().Execute(ConnectParameter);
        }

        #endregion

        #region Event Handlers

        public void CloseModalExecute( ) {
            ((Views.IMainWindow)Application.Current?.MainWindow)?.DismissModalView();
        }

        #endregion
    }
}
