// Stand-in for MVVM Light's GalaSoft.MvvmLight.Command.RelayCommand and RelayCommand<T> (delegate commands).
using System;
using System.Windows.Input;

namespace GalaSoft.MvvmLight.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        protected readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        /// <summary>
        /// This stub drops every handler, so bound controls never query CanExecute again; MVVM
        /// Light's RelayCommand forwards handlers to WPF's CommandManager.RequerySuggested.
        /// </summary>
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public virtual void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                _execute();
            }
        }
    }

    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;

        public RelayCommand(Action<T> execute)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public virtual void Execute(object parameter)
        {
            _execute(parameter == null ? default : (T)parameter);
        }
    }
}
