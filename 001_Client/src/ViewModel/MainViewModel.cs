using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using CyviNor.Client.Command;
using CyviNor.Client.Data.Entity;
using CyviNor.Client.Services;
using CyviNor.Client.Utils.Modal;
using CyviNor.Client.Views;
using NLog;
using Strings = CyviNor.Client.Resources.Strings;

namespace CyviNor.Client.ViewModel
{
    /// <summary>
    /// This class contains properties that a View can data bind to.
    /// <para>
    /// See http://www.mvvmlight.net
    /// </para>
    /// </summary>
    public class MainViewModel : VpnViewModelBase
    {
        private PageType _currentPage;

        /// <summary>
        /// Gets or sets the current active page.
        /// </summary>
        public PageType CurrentPage
        {
            get { return _currentPage; }
            set
            {
                // The settings icon is hidden on the splash page and shown on every other page.
                SettingsIconVisibility = value == PageType.SPLASH
                    ? Visibility.Hidden
                    : Visibility.Visible;
                _currentPage = value;
            }
        }

        private Visibility _settingsIconVisibility;
        private readonly ISettingsProviderService _settingsProvider;

        /// <summary>
        /// Gets or sets the current boundary for the settings icon visibility.
        /// </summary>
        public Visibility SettingsIconVisibility
        {
            get { return _settingsIconVisibility; }
            set
            {
                _settingsIconVisibility = value;
                RaisePropertyChanged("SettingsIconVisibility");
            }
        }

        /// <summary>
        /// The  condition that determines if a switch mode command has been called.
        /// </summary>
        private bool _hasSwitched;

        /// <summary>
        /// A reference to the logger class for this ViewModel.
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger(Strings.LOGGER_NAME);

        /// <summary>
        /// Initializes a new instance of the <see cref="MainViewModel"/> class.
        /// </summary>
        /// <param name="vpnService">The VPN service that is used across the application for VPN configuration and service calls.</param>
        public MainViewModel(IVpnService vpnService) : base(vpnService)
        {
            // The icon starts hidden until a page is assigned.
            _settingsIconVisibility = Visibility.Hidden;
            // The settings service must be registered in SimpleIoc before this view model is
            // constructed.
            _settingsProvider = SimpleIoc.Default.GetInstance<ISettingsProviderService>();

            SwitchToStandardCommand = new RelayCommand(StandardMode);
            SwitchToSimpleCommand = new RelayCommand(SimpleMode);
            SwitchToStandardSettingsCommand = new RelayCommand(SwitchToStandardSettings);

            MinimizeCommand = new RelayCommand(OnMinimizeWindow);
            MaximizeCommand = new RelayCommand(OnMaximizeWindow);
            CloseCommand = new RelayCommand(OnCloseApplication);
            DragCommand = new RelayCommand(OnDragWindow);

            vpnService.VpnStatusChanged += OnVpnServiceStatusUpdate;
            vpnService.VpnInitiateError += OnVpnInitializeFailed;
            vpnService.VpnConnectionError += OnVpnConnectionFailed;
        }

        private void OnVpnInitializeFailed(object sender, ExceptionEventArgs args)
        {
            // Nothing is shown when there is no application or the main window is not an
            // IMainWindow.
            var mainWindow = Application.Current?.MainWindow as IMainWindow;
            // A missing TAP device gets the install dialog; any other init error gets the generic
            // VPN error view.
            if (args.Error is TapDeviceNotFoundException)
            {
                mainWindow?.DisplayModalView(
                    mainWindow.GetModalView(mainWindow.GetTapInstallDialogView()));
            }
            else
            {
                mainWindow?.DisplayModalView(
                    mainWindow.GetModalView(mainWindow.GetVpnErrorView()));
            }
        }

        private void OnVpnConnectionFailed(object sender, ExceptionEventArgs args)
        {
            var mainWindow = Application.Current?.MainWindow as IMainWindow;
            mainWindow?.DisplayModalView(
                mainWindow.GetModalView(mainWindow.GetVpnErrorView()));
        }

        private void OnVpnServiceStatusUpdate(object sender, ZALNEVEL.Vpn.ConnectionStatusEventArgs args)
        {
            // Connected and Disconnected are final states and dismiss any modal. Other states show
            // a progress modal only when none is showing, so an open modal is not replaced and
            // repeated updates do not stack.
            if (args.Status == ZALNEVEL.Vpn.VpnConnectionStatus.Connected ||
                args.Status == ZALNEVEL.Vpn.VpnConnectionStatus.Disconnected)
            {
                ModalPresenter.DismissCurrentModal();
            } else if (!ModalPresenter.IsModalShowing)
            {
                // Disconnecting gets its own text; every other intermediate status shows the
                // connecting text.
                ModalPresenter.PresentProgressModal(
                    args.Status == ZALNEVEL.Vpn.VpnConnectionStatus.Disconnecting
                        ? Strings.MODAL_WINDOW_DISCONNECTING
                        : Strings.MODAL_WINDOW_CONNECTING);
            }
        }

        /// <summary>
        /// Should close the main window.
        /// </summary>
        public bool ShouldCloseMainWindow(IMainWindow window)
        {
            // A mode switch closes the old window through this check, so it must close without
            // applying the quit policy. The flag is reset so that the next user close follows the
            // policy again.
            if (_hasSwitched || CurrentPage == PageType.SPLASH)
            {
                _hasSwitched = false;
                return true;
            }

            // ASK cancels the close and shows a dialog instead. HIDE keeps the app running hidden,
            // and window must be a Window for the cast.
            if (_settingsProvider.QuitType == QuitType.ASK)
            {
                var mainWindow = Application.Current?.MainWindow as IMainWindow;
                mainWindow?.DisplayModalView(mainWindow.GetModalView(mainWindow.GetCloseWindowDialogView()));
                return false;
            }

            if (_settingsProvider.QuitType == QuitType.HIDE)
            {
                ((Window) window).Hide();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Gets the switch to standard command.
        /// </summary>
        public ICommand SwitchToStandardCommand { get; internal set; }

        /// <summary>
        /// Gets the switch to compact command.
        /// </summary>
        public ICommand SwitchToSimpleCommand { get; internal set; }

        /// <summary>
        /// Gets the switch to standard settings command.
        /// </summary>
        public ICommand SwitchToStandardSettingsCommand { get; internal set; }

        /// <summary>
        /// Gets the minimize command.
        /// </summary>
        public ICommand MinimizeCommand { get; internal set; }

        /// <summary>
        /// Gets the maximize command.
        /// </summary>
        public ICommand MaximizeCommand { get; internal set; }

        /// <summary>
        /// Gets the close command.
        /// </summary>
        public ICommand CloseCommand { get; internal set; }

        /// <summary>
        /// Gets the drag command.
        /// </summary>
        public ICommand DragCommand { get; internal set; }

        /// <summary>
        /// The method that is actioned when the switch to standard settings command is executed.
        /// </summary>
        private void SwitchToStandardSettings()
        {
            // The page is set first so StandardWindow opens on it. If StandardMode returns early,
            // CurrentPage still becomes SETTINGS.
            CurrentPage = PageType.SETTINGS;
            StandardMode();
        }

        /// <summary>
        /// Switch to standard mode.
        /// </summary>
        private void StandardMode()
        {
            // Switching windows is refused while a connection is being set up.
            if (BoundVpnService.ConnectionStatus == ZALNEVEL.Vpn.VpnConnectionStatus.Connecting)
            {
                // dont allow this if we are connecting
                return;
            }

            _logger.Info(Strings.STANDARD_MODE_CONFIG_LOG);
            // This is set before the old window is closed so that ShouldCloseMainWindow lets that
            // close through.
            _hasSwitched = true;

            // The new window is built before the old one closes and becomes MainWindow only
            // afterwards. It keeps the current page, whereas SimpleMode always opens on
            // QUICK_CONNECT.
            var mainWindow = new StandardWindow(CurrentPage);
            Application.Current.MainWindow.Close();
            Application.Current.MainWindow = mainWindow;
            mainWindow.Show();
        }

        /// <summary>
        /// Switch to compact mode.
        /// </summary>
        private void SimpleMode()
        {
            _logger.Info(Strings.SIMPLE_MODE_CONFIG_LOG);
            _hasSwitched = true;

            var mainWindow = new SimpleWindow(PageType.QUICK_CONNECT);
            Application.Current.MainWindow.Close();
            Application.Current.MainWindow = mainWindow;
            mainWindow.Show();
        }

        /// <summary>
        /// Minimize the window manually.
        /// </summary>
        private void OnMinimizeWindow()
        {
            // Under the HIDE quit policy, minimize hides the window, except on the splash page.
            if(_settingsProvider.QuitType == QuitType.HIDE && CurrentPage != PageType.SPLASH)
                Application.Current.MainWindow.Hide();
            else
                Application.Current.MainWindow.WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Maximize the window manually.
        /// </summary>
        private void OnMaximizeWindow()
        {
            // Any state other than Normal, including Minimized, is restored to Normal.
            if (Application.Current.MainWindow.WindowState == WindowState.Normal)
            {
                Application.Current.MainWindow.WindowState = WindowState.Maximized;
            } else
            {
                Application.Current.MainWindow.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// Close the main window.
        /// </summary>
        private void OnCloseApplication()
        {
            Application.Current.MainWindow.Close();
        }

        /// <summary>
        /// Drag the window.
        /// </summary>
        private void OnDragWindow()
        {
            // WPF DragMove only works while the left mouse button is down.
            Application.Current.MainWindow.DragMove();
        }
    }
}
