/*
 * Reads the structure elements of the requested types from a drawing file and answers with a
 * serialized CADStructureElementCollectionMessage, which also carries whether the document's
 * version supports structure elements. GetData opens the file through SharedDocument, queries it,
 * builds the reply and closes the document in the finally block, so an opened document is closed
 * even when a query throws. The message passes Guid.Empty to the base constructor instead of a
 * session id.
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
    public class GetCADStructureElementCollectionMessage : BaseDOCsMessage
    {
        #region Ctors

        public GetCADStructureElementCollectionMessage( string draftFileName, string[] structureElementTypes )
            : base( Guid.Empty )
        {
            // Only the file name is checked; structureElementTypes may be null and goes to
            // GetStructureElements as given.
            if ( string.IsNullOrEmpty( draftFileName ) )
                throw new ArgumentException( "draftFileName" );

            DraftFileName = draftFileName;
            StructureElementTypes = structureElementTypes;
        }

        #endregion

        public string DraftFileName { get; }

        public string[] StructureElementTypes { get; }

        public override byte[] GetData( object control, IFilePreviewPluginCallback callback )
        {
            SharedDocument document = null;
            try
            {
                document = SharedDocument.OpenDocument( DraftFileName );

                var supportStructureElements = InteractiveCADVersionChecker.SupportStructureElements( document.GetVersion() );

                return new CADStructureElementCollectionMessage( document.GetStructureElements( StructureElementTypes ),
                    supportStructureElements ).Serialize();
            }
            catch
            {
                throw;
            }
            finally
            {
                if ( document != null )
                    SharedDocument.CloseDocument( document );
            }
        }
    }
}
