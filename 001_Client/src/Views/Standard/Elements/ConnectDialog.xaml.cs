/*
 * Hosts the connect dialog's markup and exposes CloseModal, a command that asks the application's
 * main window, through IMainWindow, to dismiss the modal view that shows this dialog.
 */
using CyviNor.Client.Properties;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace CyviNor.Client.Views.Standard.Elements
{
	/// <summary>
	/// Interaction logic for ConnectDialog.xaml
	/// </summary>
	public partial class ConnectDialog : UserControl
	{
		public System.Windows.Input.ICommand CloseModal
		{
			get;
			internal set;
		}

		public ConnectDialog()
		{
			this.InitializeComponent();

			CloseModal = new GalaSoft.MvvmLight.Command.RelayCommand(CloseModalExecute);
		}

		public void CloseModalExecute()
		{
			((IMainWindow)Application.Current?.MainWindow)?.DismissModalView();
		}
	}
}
