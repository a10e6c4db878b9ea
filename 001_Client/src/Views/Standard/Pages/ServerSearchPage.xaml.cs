namespace CyviNor.Client.Views.Standard.Pages {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    
    
    /// <summary>
    /// ServerSearchPage
    /// </summary>
    public class ServerSearchPage : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.ComboBox Protocol;
        
        internal System.Windows.Controls.ComboBox Region;
        
        internal System.Windows.Controls.ComboBox Latency;
        
        internal System.Windows.Controls.Button ConnectButton;
        
        private bool _contentLoaded;
        private bool sortSelectionChanged;
        
        /// <summary>
        /// ServerSearchPage Constructor
        /// </summary>
        public ServerSearchPage() {
            this.InitializeComponent();
        }
        
        private void PreviewMouseWheelToScrollToTop(object sender, MouseWheelEventArgs e) {
            var scrollViewer = (ScrollViewer)sender;
            scrollViewer.ScrollToVerticalOffset( scrollViewer.VerticalOffset - e.Delta );
            e.Handled = true;
        }
        
        private void ComboBox_SelectionChanged(object sender, EventArgs e) {
            sortSelectionChanged = true;
        }
        
        private void ComboBox_DropDownClosed(object sender, EventArgs e) {
            var viewModel = (sender as ComboBox)?.DataContext as CyviNor.Client.ViewModel.Element.ServerListViewModel;
            if( viewModel != null )
            {
                if( !sortSelectionChanged )
                {
                    viewModel.SortDescending = !viewModel.SortDescending;
                }
                else
                {
                    if (viewModel.CurrentSort == CyviNor.Client.ViewModel.Element.ServerListViewModel.ServerSortType.FAVORITE )
                    {
                        viewModel.SortDescending = true;
                    }
                    else
                    {
                        viewModel.SortDescending = false;
                    }
                }
            }
            sortSelectionChanged = false;
        }
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/CyviNor.Client;V3.0.6.0;component/views/standard/pages/serversearchpa" +
                    "ge.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_SelectionChanged);
            ((System.Windows.Controls.ComboBox)(target)).DropDownClosed += new System.EventHandler(this.ComboBox_DropDownClosed);
            
            #line default
            #line hidden
            break;
            case 2:
            ((System.Windows.Controls.ScrollViewer)(target)).PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.PreviewMouseWheelToScrollToTop);
            
            #line default
            #line hidden
            break;
            case 3:
            this.Protocol = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 4:
            this.Region = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 5:
            this.Latency = ((System.Windows.Controls.ComboBox)(target));
            return;
            case 6:
            ((System.Windows.Controls.ScrollViewer)(target)).PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.PreviewMouseWheelToScrollToTop);
            
            #line default
            #line hidden
            break;
            case 7:
            this.ConnectButton = ((System.Windows.Controls.Button)(target));
            return;
            default:
            this._contentLoaded = true;
            break;
            }
        }
    }
}
