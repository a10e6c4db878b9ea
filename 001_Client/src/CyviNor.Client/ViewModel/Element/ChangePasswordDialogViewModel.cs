using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace CyviNor.Client.ViewModel.Element {
    public class ChangePasswordDialogViewModel : ViewModelBase {
        #region Command Bindings

        public ICommand CloseModalCommand { get; internal set; }
        public ICommand ChangePasswordCommand { get; internal set; }

        #endregion

        #region Constructor

        public ChangePasswordDialogViewModel() {
            CloseModalCommand = new RelayCommand(() => {
                ((Views.IMainWindow)Application.Current?.MainWindow)?.DismissModalView();
            });

            ChangePasswordCommand = new RelayCommand(ExecuteChangePasswordCommand);
        }

        #endregion

        #region Helper Functions

        private void ExecuteChangePasswordCommand() {

        }

        #endregion
    }
}
