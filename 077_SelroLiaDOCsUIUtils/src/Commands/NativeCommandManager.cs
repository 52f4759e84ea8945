using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;

using SelroLia.DOCs.UI.Utils.Controls;

namespace SelroLia.DOCs.UI.Utils.Commands
{
    public static class NativeCommandManager
    {
        /// <summary>
        /// Создает пункт меню
        /// </summary>
        /// <param name="owner">Владелец меню</param>
        /// <param name="caption">Заголовок</param>
        /// <param name="icon">Пиктограмма</param>
        /// <param name="command">Комманда</param>
        /// <param name="gesture">Сочетание клавиш</param>
        /// <returns>Пункт меню</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static MenuItem CreateMenuItem(UIElement owner, string caption, object icon = null, ICommand command = null, KeyGesture gesture = null)
        {
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            MenuItem menuItem = new MenuItem
            {
                Header = caption,
                Icon = icon,
                Command = command
            };

            // A null command with a gesture still adds an input binding, which then has no effect.
            if (gesture != null)
            {
                // The gesture text uses the invariant culture, so key names are not localized.
                menuItem.InputGestureText = gesture.GetDisplayStringForCulture(CultureInfo.InvariantCulture);

                InputBinding inputBinding = new InputBinding(command, gesture);
                owner.InputBindings.Add(inputBinding);
            }

            return menuItem;
        }

        /// <summary>
        /// Создает пункт меню
        /// </summary>
        /// <param name="owner">Владелец меню</param>
        /// <param name="command">Комманда</param>
        /// <returns>Пункт меню</returns>
        /// <exception cref="ArgumentNullException"></exception>
        public static MenuItem CreateMenuItem(UIElement owner, INativeCommand command)
        {
            // Binds the command's handlers and gesture on the owner, so the command runs only
            // while focus is within the owner. Each call adds another binding, so calling it twice
            // for one owner duplicates them.
            if (owner == null)
            {
                throw new ArgumentNullException(nameof(owner));
            }

            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            MenuItem menuItem = new MenuItem
            {
                Header = command.Caption,
                Command = command
            };

            if (command.Icon != null)
            {
                menuItem.Icon = command.IconControl;
            }

            CommandBinding commandBinding = new CommandBinding(command, command.ExecuteHandler, command.CanExecuteHandler);
            owner.CommandBindings.Add(commandBinding);

            var gesture = command.Gesture;
            if (gesture != null)
            {
                menuItem.InputGestureText = gesture.GetDisplayStringForCulture(CultureInfo.InvariantCulture);

                InputBinding inputBinding = new InputBinding(command, gesture);
                owner.InputBindings.Add(inputBinding);
            }

            return menuItem;
        }

        /// <summary>
        /// Выполняет клонирование элемента меню
        /// </summary>
        /// <param name="source">Источник для клонирования</param>
        /// <exception cref="ArgumentNullException"></exception>
        /// <returns>Клон элемента меню</returns>
        public static MenuItem Clone(this MenuItem source)
        {
            if (source is null)
            {
                throw new ArgumentNullException(nameof(source));
            }

            return new MenuItem
            {
                Header = source.Header,
                Icon = CloneIcon(source.Icon),
                Command = source.Command
            };
        }

        private static object CloneIcon(object icon)
        {
            // A visual element can belong to only one menu item, so it is copied. An image control
            // holds an icon that XAML cannot write, so a new one is made from the same source.
            if (icon is ImageControl imageControl)
            {
                return new ImageControl { Width = imageControl.Width, Height = imageControl.Height, Source = imageControl.Source };
            }

            if (icon is UIElement)
            {
                return XamlReader.Parse(XamlWriter.Save(icon));
            }

            return icon;
        }
    }
}
