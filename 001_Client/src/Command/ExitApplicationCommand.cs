using System.Runtime.CompilerServices;
using System;
using System.Windows.Input;

namespace CyviNor.Client.Command
{
    public class ExitApplicationCommand : ICommand
    {

        public event EventHandler CanExecuteChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanExecute(object parameter)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute(object parameter)
        {
            System.Windows.Application.Current?.MainWindow?.Close();
            System.Windows.Application.Current?.Shutdown();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExitApplicationCommand()
        {
        }

    }
}
