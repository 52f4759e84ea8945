using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace SelroLia.DOCs.UI.Utils.Commands
{
    /// <summary>
    /// Lets a class supply the command logic as plain methods; the routed arguments reduce to their
    /// Parameter.
    /// </summary>
    public abstract class NativeCommandExecutor
    {
        /// <summary>
        /// Проверяет можно ли выполнить команду
        /// </summary>
        protected abstract bool CanExecute(object parameter);

        /// <summary>
        /// Выполняет команду
        /// </summary>
        protected abstract void Execute(object parameter);

        /// <summary>
        /// Проверка активен ли вызов команды
        /// </summary>
        public void CanExecuteCommand(CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute(e.Parameter);
        }

        /// <summary>
        /// Выполнение команды
        /// </summary>
        public void ExecuteCommand(ExecutedRoutedEventArgs e)
        {
            Execute(e.Parameter);
        }
    }
}
