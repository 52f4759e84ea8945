/*
 * Reads the variable list of a drawing and returns it as a serialized CADVariablesListMessage. The
 * integer context given at construction is kept in _context and passed to
 * SharedDocument.OpenDocument together with the file name. After the variables are read, the
 * document is closed in finally.
 */
using System;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;
using SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class GetCADVariablesMessage : BaseDOCsMessage
    {
        private int _context;

        public string DraftFileName { get; private set; }

        public GetCADVariablesMessage( string draftFileName, int context )
            : base( Guid.Empty )
        {
            if ( string.IsNullOrEmpty( draftFileName ) )
                throw new ArgumentException( "draftFileName" );

            DraftFileName = draftFileName;
            _context = context;
        }

        public override byte[] GetData( object control, IFilePreviewPluginCallback callback )
        {
            SharedDocument document = SharedDocument.OpenDocument( DraftFileName, _context );
            try
            {
                return new CADVariablesListMessage( document.GetVariables() ).Serialize();
            }
            catch
            {
                throw;
            }
            finally
            {
                // Closing in finally releases the document whether GetVariables succeeds or
                // throws.
                if ( document != null )
                    SharedDocument.CloseDocument( document );
            }
        }
    }
}
