/*
 * Wraps delegates as a WPF ICommand. Each constructor stores one action, either parameterless or
 * taking the command parameter, plus a predicate that gates execution. Execute chooses the action
 * from the parameter it receives. Requery notifications come from the global CommandManager
 * instead of events the command raises itself.
 */
using System;
using System.Windows.Input;

namespace SelroLia.DOCs.InstanceFinder.Wpf.Framework
{
    /// <summary>
    /// Обработчик событий, связанных с ICommand.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        /// <summary>
        /// Each constructor sets only one of these two action fields.
        /// </summary>
        readonly Action _act;
        readonly Action<object> _parametrizedAct;
        /// <summary>
        /// Called on every CanExecute query, whatever parameter is passed.
        /// </summary>
        readonly Func<bool> _canExecuteGetter;

        public DelegateCommand(Action act, Func<bool> canExecuteGetter)
        {
            _act = act ?? throw new ArgumentNullException("act");
            _canExecuteGetter = canExecuteGetter ?? throw new ArgumentNullException("canExecuteGetter");
        }

        public DelegateCommand(Action<object> act, Func<bool> canExecuteGetter)
        {
            _parametrizedAct = act ?? throw new ArgumentNullException("act");
            _canExecuteGetter = canExecuteGetter ?? throw new ArgumentNullException("canExecuteGetter");
        }

        public bool CanExecute(object parameter)
        {
            return _canExecuteGetter();
        }

        public void Execute(object parameter)
        {
            // A null parameter goes to the parameterless action and any other value goes to the
            // parametrized one, so the constructor used must match how the view binds
            // CommandParameter.
            if (parameter == null)
            {
                _act();
            }
            else
            {
                _parametrizedAct(parameter);
            }
        }

        public event EventHandler CanExecuteChanged
        {
            add
            {
                // Handlers are forwarded to CommandManager.RequerySuggested, so WPF re-queries
                // CanExecute on its own input and focus events without this class raising
                // anything.
                CommandManager.RequerySuggested += value;
            }
            remove
            {
                CommandManager.RequerySuggested -= value;
            }
        }
    }
}
