using System.Windows.Controls;

namespace CyviNor.Client.Views
{
    public interface IMainWindow
    {
        /// <summary>
        /// Settable, so callers can change it apart from DisplayModalView and DismissModalView.
        /// </summary>
        bool IsModalShowing { get; set; }

        void ChangeRootViewHandler(CyviNor.Client.Messages.ChangeRootViewMessage message);

        void DisplayModalView(UserControl modalControlView);

        void DismissModalView();

        UserControl GetProgressSpinnerView();

        UserControl GetCloseWindowDialogView();

        UserControl GetTapInstallDialogView();

        UserControl GetVpnErrorView();

        UserControl GetHighCapacityDialogView();

        UserControl GetLogoutWarningDialogView();

        UserControl GetServerMaintenanceSoonDialogView();

        CyviNor.Client.View.Taskbar GetTaskbarView();

        /// <summary>
        /// Unlike the parameterless getters above, this takes the control it builds the modal view
        /// from.
        /// </summary>
        UserControl GetModalView(UserControl userControl);
    }
}
