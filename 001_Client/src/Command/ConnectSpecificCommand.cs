/*
 * Implements an always-enabled WPF command that connects to the target passed as the command
 * parameter. It picks the matching VPN service overload from the parameter's runtime type.
 */
using System;
using System.Windows.Input;
using NLog;
using CyviNor.Client.Services;
using ZALNEVEL.Data.Entity;

namespace CyviNor.Client.Command
{
    public class ConnectSpecificCommand : ICommand
    {

        private IVpnService vpnService;

        private Logger log;

        public event EventHandler CanExecuteChanged;

        public ConnectSpecificCommand(IVpnService vpnService)
        {
            log = LogManager.GetLogger("CyviNorWPF.Command.ConnectSpecificCommand");
            this.vpnService = vpnService;
        }

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            // The three checks are separate ifs, not else-ifs, so a parameter matching none of the
            // types, including null, does nothing.
            if (parameter is ServerConfiguration configuration)
            {
                log.Info("Connect specific command requested by user. Server {0} using {1} connection.", configuration.Server, configuration.ConnectionType);
                vpnService.Connect(configuration);
            }
            if (parameter is City city)
            {
                log.Info("Connect specific command requested by user. City {0}.", city.Name);
                // Connection and protocol type are passed as null here. The ServerConfiguration
                // path instead hands over the whole configuration, including its own connection
                // type.
                vpnService.Connect(city, ConnectionType: null, ProtocolType: null);
            }
            if (parameter is Server server)
            {
                log.Info("Connect specific command requested by user. City {0}.", server.Name);
                vpnService.Connect(server, ConnectionType: null, ProtocolType: null);
            }
        }

    }
}
