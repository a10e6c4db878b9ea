/*
 * Shows the latest VPN start or connection failure as a message string that the UI can bind to.
 */
namespace CyviNor.Client.ViewModel.Element {
    using System.Data.Entity;
    using System.Windows;
    using CommandLine;
    using CyviNor.Client.Services;
    using CyviNor.Client.Utils;
    using CyviNor.Client.ViewModel;
    using CyviNor.Client.ViewModel.Element;
    using ZALNEVEL.Data;
    using ZALNEVEL.Data.Entity;
    
    
    public class VpnErrorViewModel : VpnViewModelBase {
        
        private string vpnError;
        
        public VpnErrorViewModel(CyviNor.Client.Services.IVpnService vpnService) : 
                base(vpnService) {
            // Both the initiate and the connection failure events go through the same handler.
            vpnService.VpnInitiateError += this.OnVpnError;
            vpnService.VpnConnectionError += this.OnVpnError;
        }
        
        /// <summary>
        /// Authentication failures are shown as the localized invalid-credentials text instead of
        /// the exception message.
        /// </summary>
        private void OnVpnError(object sender, ExceptionEventArgs e) {
            if ((e.Error is ZALNEVEL.Vpn.VpnAuthenticationException)) {
                this.VpnError = ZALNEVEL.Resources.Strings.AUTHENTICATION_INVALID_CREDENTIALS;
                return;
            }
            // A null Error gives a null message, which the setter ignores.
            this.VpnError = (e.Error?.Message);
        }
        
        public string VpnError {
            get {
                return this.vpnError;
            }
            set {
                // Null, empty or unchanged values are ignored, so once an error is set it remains
                // shown until a different, non-empty message arrives.
                if (((string.IsNullOrEmpty(value) 
                            || (this.vpnError == value)) 
                            == false)) {
                    this.vpnError = value;
                    this.RaisePropertyChanged(nameof(VpnError));
                }
            }
        }
    }
}
