/*
 * Handles double clicks on the city and server rows of a filtered list. The best configuration for
 * the chosen city or server becomes the target of the shared ConnectDialogViewModel, and then a
 * ConnectDialog is shown as a modal view.
 */
using CyviNor.Client.ViewModel;
using CyviNor.Client.ViewModel.Element;
using CyviNor.Client.Views.Standard.Elements;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZALNEVEL.Data.Entity;
using GalaSoft.MvvmLight.Ioc;

namespace CyviNor.Client.Views.Standard.Pages
{
	public partial class FilterServerListView : UserControl
	{
		FilterServerListViewModel m_DataContext;

		public FilterServerListView()
		{
			this.InitializeComponent();
			// Resolved from the SimpleIoc container; if it is null, both handlers return without
			// doing anything.
			m_DataContext = SimpleIoc.Default.GetInstance<FilterServerListViewModel>();
		}

		private void City_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (m_DataContext == null)
				return;

			// Only the second click of a double click acts. The target is set before the dialog is
			// created so that the dialog opens on it.
			if (e.ClickCount == 2)
			{
				if ((sender as System.Windows.Controls.DockPanel)?.DataContext is City targetCity)
				{
					//  Prepare dialogue target
					SimpleIoc.Default.GetInstance<ConnectDialogViewModel>()?.SetTarget(m_DataContext.GetBestCityConfiguration(targetCity));

					((IMainWindow)Application.Current?.MainWindow)?.DisplayModalView(new ModalView(new ConnectDialog()));
				}
			}
		}

		private void Server_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (m_DataContext == null)
				return;

			if (e.ClickCount == 2)
			{
				if ((sender as System.Windows.Controls.DockPanel)?.DataContext is Server targetServer)
				{
					//  Prepare dialogue target
					SimpleIoc.Default.GetInstance<ConnectDialogViewModel>()?.SetTarget(m_DataContext.GetBestServerConfiguration(targetServer));

					((IMainWindow)Application.Current?.MainWindow)?.DisplayModalView(new ModalView(new ConnectDialog()));
				}
			}
		}
	}
}
