/*
 * Base for routed UI commands that carry a caption, an optional icon and an optional key gesture,
 * and that expose their own execute and can-execute handlers for a CommandBinding. Subclasses
 * implement ExecuteCommand and may override CanExecuteCommand and Gesture. The can-execute handler
 * also mirrors its result onto the icon control's IsEnabled.
 */
using System.Windows.Input;

using SelroLia.DOCs.UI.Utils.Controls;

namespace SelroLia.DOCs.UI.Utils.Commands
{
    /// <summary>
    /// Команда
    /// </summary>
    public abstract class NativeCommand : RoutedUICommand, INativeCommand
    {
        private ImageControl _iconControl;
        public string Caption { get; set; }

        public object Icon { get; set; }

        public virtual KeyGesture Gesture => null;

        /// <summary>
        /// Built from Icon on first read and then cached, so later changes to Icon don't rebuild
        /// it; while Icon is null it stays null.
        /// </summary>
        public ImageControl IconControl
        {
            get
            {
                if (_iconControl == null && Icon != null)
                {
                    _iconControl = ImageControl.Create(Icon, 16);
                }

                return _iconControl;
            }
        }

        public CanExecuteRoutedEventHandler CanExecuteHandler { get; private set; }

        public ExecutedRoutedEventHandler ExecuteHandler { get; private set; }

        public NativeCommand()
        {
            CanExecuteHandler = PreviewCanExecuteCommand;
            ExecuteHandler = ExecuteCommand;
        }

        private void PreviewCanExecuteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            CanExecuteCommand(sender, e);
            if (IconControl != null && IconControl.IsEnabled != e.CanExecute)
            {
                IconControl.IsEnabled = e.CanExecute;
            }
        }

        /// <summary>
        /// Выполнение
        /// </summary>
        public abstract void ExecuteCommand(object sender, ExecutedRoutedEventArgs e);

        public virtual void CanExecuteCommand(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
    }
}
