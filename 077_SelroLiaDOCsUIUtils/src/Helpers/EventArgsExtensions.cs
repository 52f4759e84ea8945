/*
 * Immutable event-argument classes, each carrying one value set once in the constructor.
 * TextEventArgs is for ordinary CLR events, and the rest derive from RoutedEventArgs.
 * CollectionChangedRoutedEventArgs describes a collection change as an action plus an item index.
 */
using System;
using System.Windows;


namespace SelroLia.DOCs.UI.Utils.Helpers
{
    public class TextEventArgs : EventArgs
    {
        public TextEventArgs(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class TextRoutedEventArgs : RoutedEventArgs
    {
        public TextRoutedEventArgs(
            RoutedEvent routedEvent, string text)
            : base(routedEvent)
        {
            Text = text;
        }

        public string Text { get; }
    }

    public class BoolRoutedEventArgs : RoutedEventArgs
    {
        public BoolRoutedEventArgs(
            RoutedEvent routedEvent, bool value)
            : base(routedEvent)
        {
            Value = value;
        }

        public bool Value { get; }
    }

    public class IntRoutedEventArgs : RoutedEventArgs
    {
        public IntRoutedEventArgs(
            RoutedEvent routedEvent, int value)
            : base(routedEvent)
        {
            Value = value;
        }

        public int Value { get; }
    }

    public class TypeRoutedEventArgs : RoutedEventArgs
    {
        public TypeRoutedEventArgs(
            RoutedEvent routedEvent, Type type)
            : base(routedEvent)
        {
            Type = type;
        }

        public Type Type { get; }
    }

    public class CollectionChangedRoutedEventArgs : RoutedEventArgs
    {
        public enum ActionMode
        {
            /// <summary>
            /// Refresh is the zero value, so it is also what default(ActionMode) gives.
            /// </summary>
            Refresh = 0,
            Add = 1,
            Delete = 2
        }

        /// <summary>
        /// With both defaults omitted, the event reports Refresh with index -1, which is not a
        /// valid item position.
        /// </summary>
        public CollectionChangedRoutedEventArgs(
            RoutedEvent routedEvent, ActionMode action = ActionMode.Refresh, int index = -1)
            : base(routedEvent)
        {
            Action = action;
            Index = index;
        }

        public ActionMode Action { get; }

        public int Index { get; }
    }
}
