/*
 * Relays object-change events from a preview control's inner control to an optional
 * ObjectChangeInterface, passing the changed objects as a list.
 */
using System.Linq;
using SelroLia.Model;
using SelroLiaCad;
using SelroLiaCad.Controls;

namespace SelroLia.DOCsFilePreview
{
    internal class DocsFilePreviewHelper
    {
        public IFilePreviewObjectChange ObjectChangeInterface;
        public DocsFilePreviewHelper(FilePreviewControlBase control)
        {
            control.InternalControl.ObjectChanged += InternalControl_ObjectChanged;
        }

        private void InternalControl_ObjectChanged(object sender, ControlObjectChangedEventArgs e)
        {
            // Events are dropped while no receiver is set or the event carries no object
            // collection.
            if (ObjectChangeInterface == null || e.Objects == null)
            {
                return;
            }
            ObjectChangeInterface.ObjectChange(e.Objects.ToList());
        }
    }
}
