namespace CyviNor.Client.Views.Standard.Pages {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    
    
    /// <summary>
    /// SettingsPage
    /// </summary>
    public class SettingsPage : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector {
        
        internal System.Windows.Controls.CheckBox LaunchOnStartupCheckbox;
        
        internal System.Windows.Controls.RadioButton ConnectToFastestServerRadiobutton;
        
        internal System.Windows.Controls.CheckBox BlockLanTrafficCheckbox;
        
        internal System.Windows.Controls.CheckBox ChangeIpAccessCheckbox;
        
        internal System.Windows.Controls.RadioButton ThirdPartyDnsRadiobutton;
        
        internal CyviNor.Client.Utils.WPF.IpAddressControl PrimaryDNS;
        
        internal CyviNor.Client.Utils.WPF.IpAddressControl SecondaryDNS;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// SettingsPage Constructor
        /// </summary>
        public SettingsPage() {
            this.InitializeComponent();
        }
        
        private void PreviewMouseWheelToScrollToTop(object sender, MouseWheelEventArgs e) {
            var scrollviewer = (ScrollViewer)sender;
            scrollviewer.ScrollToVerticalOffset( scrollviewer.VerticalOffset - e.Delta );
            e.Handled = true;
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
            System.Uri resourceLocater = new System.Uri("/CyviNor.Client;V3.0.6.0;component/views/standard/pages/settingspage.xa" +
                    "ml", System.UriKind.Relative);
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
            ((System.Windows.Controls.ScrollViewer)(target)).PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.PreviewMouseWheelToScrollToTop);
            
            #line default
            #line hidden
            break;
            case 2:
            this.LaunchOnStartupCheckbox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 3:
            this.ConnectToFastestServerRadiobutton = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 4:
            ((System.Windows.Controls.ScrollViewer)(target)).PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.PreviewMouseWheelToScrollToTop);
            
            #line default
            #line hidden
            break;
            case 5:
            this.BlockLanTrafficCheckbox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 6:
            ((System.Windows.Controls.ScrollViewer)(target)).PreviewMouseWheel += new System.Windows.Input.MouseWheelEventHandler(this.PreviewMouseWheelToScrollToTop);
            
            #line default
            #line hidden
            break;
            case 7:
            this.ChangeIpAccessCheckbox = ((System.Windows.Controls.CheckBox)(target));
            return;
            case 8:
            this.ThirdPartyDnsRadiobutton = ((System.Windows.Controls.RadioButton)(target));
            return;
            case 9:
            this.PrimaryDNS = ((CyviNor.Client.Utils.WPF.IpAddressControl)(target));
            return;
            case 10:
            this.SecondaryDNS = ((CyviNor.Client.Utils.WPF.IpAddressControl)(target));
            return;
            default:
            this._contentLoaded = true;
            break;
            }
        }
    }
}
