/*
 * Forwards a tree change to the preview control. GetData passes the stored filter to the control's
 * assembly-tree-changed handler and returns an empty byte array.
 */
using System;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCsFilePreview;
using SelroLia.PdmFramework.CadPresenter.Events;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class NotifyPreviewTreeChangedInDOCsMessage : BaseDOCsMessage
    {
        private readonly string _filter;
        public NotifyPreviewTreeChangedInDOCsMessage( Guid sessionId, string filter ) : base( sessionId )
        {
            _filter = filter;
        }

        public override byte[] GetData( object control, IFilePreviewPluginCallback callback )
        {
            // If control is not a FilePreviewAdvancedControl, the cast gives null and the call is
            // skipped, but the empty reply is still returned.
            FilePreviewAdvancedControl advancedControl = control as FilePreviewAdvancedControl;
            advancedControl?.OnAssemblyTreeChanged( new AssemblyTreeChangedEventArgs { Filter = _filter } );
            return Array.Empty<byte>();
        }
    }
}
