/*
 * Fetches a dimension from a draft file. GetData opens the file as a SharedDocument with a null
 * context, asks it for the dimension matching SearchString and returns the result in a serialized
 * DimensionMessage. The constructor rejects a null or empty file name or search string. The
 * document is closed in finally whether the call succeeds or throws.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;
using SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide.DraftFileNameSharings;
using SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class GetCADDimensionMessage : BaseDOCsMessage
    {
        public string DraftFileName { get; private set; }
        public string SearchString { get; private set; }
        
        public GetCADDimensionMessage(string draftFileName, string searchString) : base(Guid.Empty)
        {
            if (string.IsNullOrEmpty(draftFileName))
                throw new ArgumentException(nameof(draftFileName));
            if (string.IsNullOrEmpty(searchString))
                throw new ArgumentException(nameof(searchString));
            this.DraftFileName = draftFileName;
            this.SearchString = searchString;
        }

        
        public override byte[] GetData(object control, IFilePreviewPluginCallback callback)
        {
            // No context value is stored by this message, so OpenDocument receives null as its
            // second argument.
            SharedDocument document = SharedDocument.OpenDocument(DraftFileName, null, true);
            try
            {
                var result = document.GetDimension(this.SearchString);
                return new DimensionMessage(result).Serialize();
            }
            catch
            {
                // Exceptions propagate unchanged, and the finally block still closes the document
                // before they leave this method.
                throw;
            }
            finally
            {
                if (document != null)
                    SharedDocument.CloseDocument(document);
            }
        }


    }
}
