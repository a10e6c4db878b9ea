/*
 * Implements an always-enabled WPF command that connects to the server the user intends. It takes
 * the server, connection type and protocol type from the HighLoadViewModel in the SimpleIoc
 * container, logs the server's name and capacity, and passes the three values to the VPN service.
 */
using System;
using System.Windows.Input;
using NLog;
using CyviNor.Client.Services;
using CyviNor.Client.ViewModel.Element;
using GalaSoft.MvvmLight.Ioc;

namespace CyviNor.Client.Command
{
    public class ConnectHighCapacityCommand : ICommand
    {

        private IVpnService vpnService;

        private Logger log;

        public event EventHandler CanExecuteChanged;

        public ConnectHighCapacityCommand(IVpnService vpnService)
        {
            log = LogManager.GetLogger("CyviNorWPF.Command.ConnectHighCapacityCommand");
            this.vpnService = vpnService;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The view model is looked up at execution time, so the values used are the ones it
            // holds at that moment. A null IntendedServer throws on the log line.
            var highLoadViewModel = SimpleIoc.Default.GetInstance<HighLoadViewModel>();
            log.Info("Connect high capacity command requested by user. Server {0} with {1}% capacity.", highLoadViewModel.IntendedServer.Name, highLoadViewModel.IntendedServer.Capacity);
            vpnService.Connect(highLoadViewModel.IntendedServer, highLoadViewModel.IntendedConnectionType, highLoadViewModel.IntendedProtocolType);
        }

    }
}
