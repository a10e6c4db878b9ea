/*
 * Frame for modal content: the constructor places the given control in its content presenter, and
 * GetConnectDialog picks the connect dialog that matches the kind of main window.
 */
using CyviNor.Client.ViewModel;
using CyviNor.Client.ViewModel.Element;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using CyviNor.Client.Properties;

using CyviNor.Client.Views.Simple.Elements;


namespace CyviNor.Client.Views.Standard.Elements
{
	/// <summary>
	/// Interaction logic for ModalView.xaml
	/// </summary>
	public partial class ModalView : UserControl
	{
		public ModalView(UserControl userControl)
		{
			this.InitializeComponent();

			//  Set content
			ModalViewContentPresenter.Content = userControl;
		}

		/// <summary>
		/// A SimpleWindow main window gets the Simple dialog; any other main window gets this
		/// namespace's ConnectDialog.
		/// </summary>
		public static UserControl GetConnectDialog()
		{
			Window window = Application.Current.MainWindow;

			if (window is SimpleWindow)
			{
				return new Simple.Elements.ConnectDialog();
			}
			else
			{
				return new ConnectDialog();
			}
		}
	}
}
