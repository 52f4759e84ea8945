/*
 * Presents a WPF DragEventArgs through the application's IDragEventArgsAdapter. Effects and key
 * states are converted with AdapterExtensions on every read, and Handled is passed straight
 * through. The data object adapter is built once in the constructor and reused for each Data
 * access.
 */
using System.Windows;

using SelroLia.DOCs.IoC.Infrastructure.Enums.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Inputs;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI.Events;
using SelroLia.DOCs.IoC.Infrastructure.Structs.UI;
using SelroLia.DOCs.UI.Utils.UIFramework;

using IDataObject = SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI.IDataObject;
using Point = SelroLia.DOCs.IoC.Infrastructure.Structs.UI.Point;

namespace SelroLia.DOCs.UI.Utils.Adapters
{
    public class DragEventArgsAdapter : IDragEventArgsAdapter
    {
        private DragEventArgs _adaptee;
        private DataObjectAdapter _dataObjectAdapter;
        private Point _position;

        public DragEventArgsAdapter(DragEventArgs adaptee)
        {
            _adaptee = adaptee;
            _dataObjectAdapter = new DataObjectAdapter(_adaptee.Data);
        }

        public object Adaptee { get => _adaptee; }
        public DragEventArgs BaseEventArgs { get => _adaptee; }

        /// <summary>
        /// Reads the effects the drag source allows but writes the chosen effect to Effects, so a
        /// value set here is not what the getter returns next.
        /// </summary>
        public InsertAction DragEffects
        {
            get => _adaptee.AllowedEffects.ToCommon();
            set => _adaptee.Effects = value.ToWindow();
        }
        public IDataObject Data => _dataObjectAdapter;
        public KeyModifiers KeyModifiers => _adaptee.KeyStates.ToCommon();
        public bool Handled { get => _adaptee.Handled; set => _adaptee.Handled = value; }
        /// <summary>
        /// Kept in this object only; it is neither taken from nor written to the wrapped event.
        /// </summary>
        public Point Position { get => _position; set => _position = value; }

        /// <summary>
        /// relativeTo must be a WPF IInputElement; the cast throws InvalidCastException otherwise.
        /// </summary>
        public Point GetPosition(object relativeTo)
        {
            IInputElement inputElement = (IInputElement)relativeTo;
            return _adaptee.GetPosition(inputElement).ToCommonPoint();
        }
    }
}
