using System.Windows.Input;
using SelroLia.DOCs.UI.Utils.Controls;

namespace SelroLia.DOCs.UI.Utils.Commands
{
    /// <summary>
    /// A command shown as a menu item (NativeCommandManager.CreateMenuItem): its caption, icon and
    /// key gesture, and the handlers its command binding runs.
    /// </summary>
    public interface INativeCommand : ICommand
    {
        string Caption { get; }

        object Icon { get; }

        ImageControl IconControl { get; }

        KeyGesture Gesture { get; }

        ExecutedRoutedEventHandler ExecuteHandler { get; }

        CanExecuteRoutedEventHandler CanExecuteHandler { get; }
    }
}
