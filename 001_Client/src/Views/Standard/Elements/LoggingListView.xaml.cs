namespace CyviNor.Client.Views.Standard.Elements {
    using System;
    using System.Collections.Specialized;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using GalaSoft.MvvmLight.Ioc;
    using CyviNor.Client.ViewModel.Element;
    
    
    /// <summary>
    /// LoggingListView
    /// </summary>
    public class LoggingListView : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.ListView LogView;
        
        internal System.Windows.Controls.Button CopyLogs;
        
        internal System.Windows.Controls.Button OpenOpenVpnLogs;
        
        internal System.Windows.Controls.Button OpenApplicationLogs;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// LoggingListView Constructor
        /// </summary>
        public LoggingListView() {
            this.InitializeComponent();
            SimpleIoc.Default.GetInstance<LoggingListViewModel>().LogCollection.CollectionChanged += OnLogCollectionChanged;
        }
        
        private void PreviewMouseWheelToScrollToTop(object sender, MouseWheelEventArgs e) {
            var scrollViewer = (ScrollViewer)sender;
            scrollViewer.ScrollToVerticalOffset( scrollViewer.VerticalOffset - e.Delta );
            e.Handled = true;
        }
        
        private void OnLogCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {
            LogView.Items.MoveCurrentToLast();
            LogView.ScrollIntoView(LogView.Items.CurrentItem);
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
            System.Uri resourceLocater = new System.Uri("/CyviNor.Client;V3.0.6.0;component/views/standard/elements/logginglistview.x" +
                    "aml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            ((System.Windows.Controls.ScrollViewer)(target)).PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.PreviewMouseWheelToScrollToTop);
            
            #line default
            #line hidden
            break;
            case 2:
            this.LogView = ((System.Windows.Controls.ListView)(target));
            return;
            case 3:
            this.CopyLogs = ((System.Windows.Controls.Button)(target));
            return;
            case 4:
            this.OpenOpenVpnLogs = ((System.Windows.Controls.Button)(target));
            return;
            case 5:
            this.OpenApplicationLogs = ((System.Windows.Controls.Button)(target));
            return;
            default:
            this._contentLoaded = true;
            break;
            }
        }
    }
}
