namespace CyviNor.Client.Views.Standard.Pages {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using LiveCharts.Wpf.Charts.Base;
    
    
    /// <summary>
    /// QuickConnectPage
    /// </summary>
    public class QuickConnectPage : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.Button ConnectButton;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// QuickConnectPage Constructor
        /// </summary>
        public QuickConnectPage() {
            this.InitializeComponent();
            Chart.Colors = new System.Collections.Generic.List<System.Windows.Media.Color> {
                ((System.Windows.Media.Color)(System.Windows.Application.Current.Resources["HeaderBackgroundColor"])),
                System.Windows.Media.Colors.Red,
            };
        }
        
        private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            var comboBox = sender as ComboBox;
            if( comboBox?.SelectedIndex == -1 && comboBox.HasItems )
            {
                comboBox.SelectedIndex = 0;
            }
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
            System.Uri resourceLocater = new System.Uri("/CyviNor.Client;V3.0.6.0;component/views/standard/pages/quickconnectpage.xaml", System.UriKind.Relative);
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
            
            #line default
            #line hidden
            break;
            case 2:
            ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(ComboBox_SelectionChanged);
            
            #line default
            #line hidden
            break;
            case 3:
            ((System.Windows.Controls.ComboBox)(target)).SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.ComboBox_SelectionChanged);
            
            #line default
            #line hidden
            break;
            case 4:
            this.ConnectButton = ((System.Windows.Controls.Button)(target));
            return;
            default:
            this._contentLoaded = true;
            break;
            }
        }
    }
}
