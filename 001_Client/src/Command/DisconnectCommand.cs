/*
 * Implements a WPF command that disables itself while an on-demand disconnect runs. It clears its
 * flag and raises CanExecuteChanged, awaits the VPN service's disconnect, then sets the flag again
 * and notifies a second time.
 */
using System;
using System.Windows.Input;
using NLog;
using CyviNor.Client.Services;

namespace CyviNor.Client.Command
{
    public class DisconnectCommand : ICommand
    {

        private IVpnService vpnService;

        private Logger log;

        private bool canExecuteCommand;

        public event EventHandler CanExecuteChanged;

        public DisconnectCommand(IVpnService vpnService)
        {
            log = LogManager.GetLogger("CyviNorWPF.Command.DisconnectCommand");
            canExecuteCommand = true;
            this.vpnService = vpnService;
        }

        public bool CanExecute(object parameter)
        {
            return canExecuteCommand;
        }

        /// <summary>
        /// The method is async void to fit ICommand.Execute, so it returns to its caller at the
        /// await, before the disconnect finishes.
        /// </summary>
        public async void Execute(object parameter)
        {
            canExecuteCommand = false;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            log.Info("Disconnect on-demand requested by user.");
            await vpnService.DisconnectConnection();
            canExecuteCommand = true;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }

    }
}
