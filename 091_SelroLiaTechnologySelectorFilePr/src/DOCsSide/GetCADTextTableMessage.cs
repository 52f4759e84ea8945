/*
 * Fetches the table of a CAD object from that object's document and returns it as a serialized
 * CADTextTableMessage. GetData opens the file named by ObjectInfo.DocumentFileName, reads the
 * table and closes the document in finally.
 */
using System;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;
using SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class GetCADTextTableMessage : BaseDOCsMessage
    {
        #region Свойства

        public CADObjectInfo ObjectInfo { get; private set; }

        #endregion

        #region Ctors

        public GetCADTextTableMessage( CADObjectInfo cadObjectInfo )
            : base( Guid.Empty )
        {
            ObjectInfo = cadObjectInfo;
        }

        #endregion

        public override byte[] GetData( object control, IFilePreviewPluginCallback callback )
        {
            // The open runs before the try, so if it throws there is no document to close.
            // ObjectInfo must be non-null here because the constructor does not check it.
            SharedDocument cadDocument = SharedDocument.OpenDocument( ObjectInfo.DocumentFileName );
            try
            {
                var table = cadDocument.GetTable( ObjectInfo );
                return new CADTextTableMessage( table ).Serialize();
            }
            catch
            {
                throw;
            }
            finally
            {
                if ( cadDocument != null )
                    SharedDocument.CloseDocument( cadDocument );
            }
        }
    }
}
