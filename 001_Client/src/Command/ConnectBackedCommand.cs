/*
 * Implements a WPF command that is always executable and never raises CanExecuteChanged. When
 * executed, it logs the request and calls the VPN service's parameterless Connect.
 */
using GalaSoft.MvvmLight.Ioc;
using CyviNor.Client.Services;
using CyviNor.Client.ViewModel.Element;
using NLog;
using System;
using System.Windows.Input;
using ZALNEVEL.Vpn;

namespace CyviNor.Client.Command
{
    public class ConnectBackedCommand : ICommand
    {

        private IVpnService vpnService;

        private Logger log;

        public event EventHandler CanExecuteChanged;

        public ConnectBackedCommand(IVpnService vpnService)
        {
            log = LogManager.GetLogger("CyviNorWPF.Command.ConnectBackedCommand");
            this.vpnService = vpnService;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            log.Info("Connect backtracked command requested by user.");
            // The command parameter is ignored. The call passes no server, connection type or
            // protocol type.
            vpnService.Connect();
        }

    }
}
