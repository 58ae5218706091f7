/*
 * Wraps an action and an optional predicate over a parameter of type T as an ICommand, so code can
 * bind buttons or call Execute with a typed argument; both calls first cast the untyped command
 * parameter to T.
 */
namespace ConfigureMosaicHlp
{
    using System;
    using System.Windows.Input;


    public class DelegateCommand_OneParam<T> : ICommand
    {
        #region Attributes

        private readonly Action<T> _Execute;
        private readonly Predicate<T> _CanExecute;
        #endregion

        #region Construction & Destruction

        public DelegateCommand_OneParam(Action<T> execute, Predicate<T> canExecute = null)
        {
            _Execute = execute;
            _CanExecute = canExecute;
        }

        #endregion

        #region Interface implementations
        // ICommand: no WPF CommandManager here, so the view model loads under Mono; nothing
        // raises the event.
        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter)
        {
            // With no predicate the command can always run; otherwise a parameter of another type
            // throws InvalidCastException here.
            return _CanExecute == null || _CanExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _Execute((T)parameter);
        }
        #endregion
    }
}
