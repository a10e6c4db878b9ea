/*
 * Implements an always-enabled WPF command that closes the application's main window and then
 * shuts the application down, skipping any step whose target is null.
 */
using System;
using System.Windows.Input;

namespace CyviNor.Client.Command
{
    public class ExitApplicationCommand : ICommand
    {

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object parameter)
        {
            System.Windows.Application.Current?.MainWindow?.Close();
            System.Windows.Application.Current?.Shutdown();
        }

        public ExitApplicationCommand()
        {
        }

    }
}
