// Stand-in for MVVM Light's GalaSoft.MvvmLight.CommandWpf.RelayCommand (delegate command re-queried by WPF's CommandManager).
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.CommandWpf
{
    public class RelayCommand : Command.RelayCommand, ICommand
    {
        public RelayCommand(Action execute, Func<bool> canExecute = null) : base(execute, canExecute)
        {
        }

        public new event EventHandler CanExecuteChanged
        {
            add { if (_canExecute != null) CommandManager.RequerySuggested += value; }
            remove { if (_canExecute != null) CommandManager.RequerySuggested -= value; }
        }
    }
}
