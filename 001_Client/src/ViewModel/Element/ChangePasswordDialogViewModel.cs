/*
 * View model for a change-password dialog. The view supplies the three password strings.
 * ChangePasswordCommand checks that the new and confirmation entries match, then asks
 * UserProviderService to change the password. Any failure appears through the bound Error
 * property. On success it clears the error and the stored passwords, then closes the dialog
 * through CloseModalCommand.
 */
using System;
using System.Windows;
using System.Windows.Input;
using CyviNor.Client.Resources;
using CyviNor.Client.Services;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CyviNor.Client.ViewModel.Element {
    public class ChangePasswordDialogViewModel : ViewModelBase {
        private readonly UserProviderService _userProviderService;
        private string _error;

        #region Properties

        // Handed over by the dialog's password boxes (a PasswordBox cannot be bound), so nothing listens for changes.
        public string CurrentPassword { get; set; }

        public string NewPassword { get; set; }

        public string ConfirmPassword { get; set; }

        public string Error {
            get => _error;
            set { _error = value; RaisePropertyChanged(nameof(Error)); }
        }

        #endregion

        #region Command Bindings

        public ICommand CloseModalCommand { get; internal set; }
        public ICommand ChangePasswordCommand { get; internal set; }

        #endregion

        #region Constructor

        public ChangePasswordDialogViewModel(UserProviderService userProviderService) {
            _userProviderService = userProviderService;

            CloseModalCommand = new RelayCommand(() => {
                ((Views.IMainWindow)Application.Current?.MainWindow)?.DismissModalView();
            });

            ChangePasswordCommand = new RelayCommand(ExecuteChangePasswordCommand);
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// This is async void because RelayCommand takes an Action, and every exception from
        /// ChangePassword is caught below. The check uses ordinal string equality, so two null
        /// entries count as matching. On a mismatch the service is never called.
        /// </summary>
        private async void ExecuteChangePasswordCommand() {
            if (NewPassword != ConfirmPassword) {
                Error = Strings.CHANGE_PASSWORD_DIALOG_PASSWORDS_DO_NOT_MATCH;
                return;
            }

            try {
                await _userProviderService.ChangePassword(CurrentPassword, NewPassword);
            }
            catch (Exception e) {
                Error = e.Message;
                return;
            }

            Error = string.Empty;
            // Drops the passwords once they are used. The view gets no notification, because these
            // properties raise no change events.
            CurrentPassword = NewPassword = ConfirmPassword = null;
            CloseModalCommand.Execute(null);
        }

        #endregion
    }
}
