/*
 * Routed event arguments for lookup boxes: the base carries the ILookUpViewItem the event
 * concerns, and LookUpViewButtonArgs also carries the popup Button involved. Both values are set
 * once in the constructor and are read-only.
 */
using System.Windows.Controls;
using DevExpress.Xpf.Editors;
using System.Windows;

namespace SelroLia.DOCs.UI.Utils.Controls.Boxes
{
    public class LookUpViewArgs : RoutedEventArgs
    {
        public LookUpViewArgs(RoutedEvent routedEvent, ILookUpViewItem item)
            : base(routedEvent)
        {
            Item = item;
        }

        public ILookUpViewItem Item { get; }
    }

    public class LookUpViewButtonArgs : LookUpViewArgs
    {
        public LookUpViewButtonArgs(RoutedEvent routedEvent, Button popupButton, ILookUpViewItem item) : base(routedEvent, item)
        {
            PopupButton = popupButton;
        }

        public Button PopupButton { get; }
    }
}
