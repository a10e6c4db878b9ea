/*
 * Handles the server list page. Double clicks on a city or server row make that city or server the
 * target of the shared ConnectDialogViewModel and show a ConnectDialog modally. Toggle buttons on
 * city rows record which city prefixes are checked so that their state can be restored when a
 * toggle loads.
 */
using CyviNor.Client.ViewModel;
using CyviNor.Client.ViewModel.Element;
using CyviNor.Client.Views.Standard.Elements;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;

using ZALNEVEL;
using ZALNEVEL.Data.Entity;
using GalaSoft.MvvmLight.Ioc;


namespace CyviNor.Client.Views.Standard.Pages
{
	/// <summary>
	/// Interaction logic for ServerListView.xaml
	/// </summary>
	public partial class ServerListView : UserControl
	{
		/// <summary>
		/// Prefixes of the cities whose toggle is checked, kept per view; ToggleButton_Checked
		/// updates this list and ToggleButton_Loaded reads it.
		/// </summary>
		List<string> m_CityList;
		public ServerListView()
		{
			this.m_CityList = new List<string>();
			this.InitializeComponent();
		}

		/// <summary>
		/// Unlike the filtered list, the city itself is the target, and no click count is checked.
		/// </summary>
		private void OnCity_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			if((sender as DockPanel)?.DataContext is City targetCity)
			{
				//  Prepare dialogue target
				SimpleIoc.Default.GetInstance<ConnectDialogViewModel>()?.SetTarget(targetCity);
				((IMainWindow)Application.Current?.MainWindow)?.DisplayModalView(new ModalView(new ConnectDialog()));
			}
		}

		private void OnServer_DoubleClick(object sender, MouseButtonEventArgs e)
		{
			if((sender as DockPanel)?.DataContext is Server targetServer)
			{
				//  Prepare dialogue target
				SimpleIoc.Default.GetInstance<ConnectDialogViewModel>()?.SetTarget(targetServer);

				((IMainWindow)Application.Current?.MainWindow)?.DisplayModalView(new ModalView(new ConnectDialog()));
			}
		}

		/// <summary>
		/// Acts on the toggle's current IsChecked: true adds the prefix only if it is absent, so no
		/// duplicates appear; any other state removes the prefix if it is present.
		/// </summary>
		private void ToggleButton_Checked(object sender, RoutedEventArgs e)
		{
			ToggleButton toggle = sender as ToggleButton;
			City city = toggle.DataContext as City;

			if(toggle.IsChecked == true)
			{
				if (this.m_CityList.Contains(city?.Prefix) == false)
				{
					this.m_CityList.Add(city?.Prefix);
				}
			}
			else if (this.m_CityList.Contains(city?.Prefix) == true)
			{
				this.m_CityList.Remove(city?.Prefix);
			}
		}
		/// <summary>
		/// Restores the checked state of a toggle whose city prefix was recorded; otherwise
		/// IsChecked is left as it is.
		/// </summary>
		private void ToggleButton_Loaded(object sender, RoutedEventArgs e)
		{
			ToggleButton toggle = sender as ToggleButton;
			City city = toggle.DataContext as City;

			if (this.m_CityList.Contains(city?.Prefix))
			{
				toggle.IsChecked = true;
			}
		}
	}
}
