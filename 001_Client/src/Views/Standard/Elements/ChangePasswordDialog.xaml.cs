using CyviNor.Client.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyviNor.Client.Views.Standard.Elements
{
	/// <summary>
	/// Interaction logic for ChangePasswordDialog.xaml
	/// </summary>
	public partial class ChangePasswordDialog : UserControl
	{
		public System.Windows.Input.ICommand CloseModal
		{
			get;
			internal set;
		}

		public ChangePasswordDialog()
		{
			this.InitializeComponent();

			CloseModal = new GalaSoft.MvvmLight.Command.RelayCommand(CloseModalExecute);
		}

		/// <summary>
		/// Does nothing when there is no current application or main window.
		/// </summary>
		public void CloseModalExecute()
		{
			((IMainWindow)Application.Current?.MainWindow)?.DismissModalView();
		}

		// A PasswordBox cannot be bound: hand its passwords to the view model as they change.
		private void OnPasswordChanged(object sender, RoutedEventArgs e)
		{
			// All three passwords are copied whenever any box changes, so the view model always
			// holds every box's current text. Nothing happens if DataContext is another type.
			if (DataContext is ViewModel.Element.ChangePasswordDialogViewModel viewModel)
			{
				viewModel.CurrentPassword = CurrentPasswordBox.Password;
				viewModel.NewPassword = NewPasswordBox.Password;
				viewModel.ConfirmPassword = ConfirmPasswordBox.Password;
			}
		}
	}
}
