namespace CyviNor.Client.Views.Standard.Elements {
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Markup;
    using GalaSoft.MvvmLight.Command;
    using CyviNor.Client.Utils;
    
    
    /// <summary>
    /// ForgotPasswordDialog
    /// </summary>
    public class ForgotPasswordDialog : System.Windows.Window, System.Windows.Markup.IComponentConnector, System.Windows.Markup.IStyleConnector {
        private RelayCommand yesCommand;
        private RelayCommand noCommand;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// ForgotPasswordDialog Constructor
        /// </summary>
        public ForgotPasswordDialog() {
            this.InitializeComponent();
            this.DataContext = this;
        }
        
        private void Button_Click(object sender, RoutedEventArgs e) {
            Close();
        }
        
        public RelayCommand YesCommand {
            get {
                return yesCommand ?? (yesCommand = new RelayCommand(ExecuteYesCommandAction));
            }
        }
        
        public RelayCommand NoCommand {
            get {
                return noCommand ?? (noCommand = new RelayCommand(ExecuteNoCommandAction));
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
            System.Uri resourceLocater = new System.Uri("/CyviNor.Client;V3.0.6.0;component/views/standard/elements/forgotpassword" +
                    "dialog.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            this._contentLoaded = true;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        [DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        void System.Windows.Markup.IStyleConnector.Connect(int connectionId, object target) {
            if (connectionId == 1)
            {
                ((System.Windows.Controls.Button)(target)).Click += new System.Windows.RoutedEventHandler(this.Button_Click);
            }
        }

        private void ExecuteYesCommandAction()
        {
            ProcessExtensions.LaunchUrl("https://account.vpn-provider.example/forgot-password");
            Close();
        }
        
        private void ExecuteNoCommandAction()
        {
            Close();
        }
    }
}
