/*
 * Shows the view model's cities as pins on a map, grouped by a cluster engine. The pins are
 * rebuilt whenever the view model raises a change for Cities. Hovering a pin makes it the view
 * model's selected pin, and leaving the map clears it. Clicking the best-city icon opens a connect
 * dialog aimed at the view model's best city.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using CyviNor.Client.Map;
using CyviNor.Client.ViewModel.Element;
using GalaSoft.MvvmLight.Ioc;
using ZALNEVEL.Data.Entity;
using System.ComponentModel;

namespace CyviNor.Client.Views.Standard.Elements
{
    /// <summary>
    /// Interaction logic for ServerMap.xaml
    /// </summary>
    public partial class ServerMap : UserControl
    {
        /// <summary>
        /// Replaced on each Cities change; the previous engine is disposed and taken off MapView
        /// first.
        /// </summary>
        private ClusterEngine<CityPushpin> clusterEngine;
        private ServerMapViewModel viewModel;

        public ServerMap()
        {
            InitializeComponent();

            // Sets the shared tile cache folder, named as given, under the default cache folder.
            MapControl.TileImageLoader.Cache = new MapControl.Caching.ImageFileCache(@"tile_graph_uat", MapControl.TileImageLoader.DefaultCacheFolder);

            DataContext = SimpleIoc.Default.GetInstance<ServerMapViewModel>();
            viewModel = DataContext as ServerMapViewModel;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
            // Passing null event args gets past the property filter, so the cities already loaded
            // are drawn once at startup.
            this.OnViewModelPropertyChanged(DataContext, null);
            this.MapView.MouseLeave += MapView_MouseLeave;
        }

        void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var model = sender as ServerMapViewModel;
            // Any change other than Cities is ignored; null args mean the initial call from the
            // constructor.
            if (e != null && e.PropertyName != "Cities")
            {
                return;
            }
            if (clusterEngine != null)
            {
                clusterEngine.Dispose();
                MapView.Children.Remove(clusterEngine);
                clusterEngine.DataContext = null;
            }

            var pushpins = new List<CityPushpin>();
            // When Cities is null, no pins or new engine are created.
            if (model?.Cities != null)
            {
                foreach (var c in model.Cities)
                {
                    // The pin's label shows how many servers the city has.
                    var pin = new CityPushpin
                    {
                        Content = c.Servers.Count,
                        City = c,
                        Template = (ControlTemplate)Resources["City_BasicMapPinMarkerContentTemplate"]
                    };
                    pushpins.Add(pin);
                }
                clusterEngine = new ClusterEngine<CityPushpin>(this.MapView, pushpins, Resources["City_ExpandedMapPinMarkerContentTemplate"] as DataTemplate);
            }
        }

        private void MapPushpin_BestIcon_MouseDown(object sender, MouseButtonEventArgs e)
        {
            //Start quick connection
            SimpleIoc.Default.GetInstance<ConnectDialogViewModel>().SetTarget(viewModel.BestCity);
            ((IMainWindow)Application.Current?.MainWindow)?.DisplayModalView(new ModalView(new ConnectDialog()));
        }

        private void MapPushpin_MouseEnter(object sender, MouseEventArgs e)
        {
            // The sender is an element inside the pin template, so its visual parent is the
            // CityPushpin itself.
            viewModel.SelectedPin = VisualTreeHelper.GetParent(sender as UIElement) as CityPushpin;
        }

        private void MapView_MouseLeave(object sender, MouseEventArgs e)
        {
            viewModel.SelectedPin = null;
        }
    }
}
