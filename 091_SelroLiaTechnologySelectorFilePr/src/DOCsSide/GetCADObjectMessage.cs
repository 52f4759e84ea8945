/*
 * Fetches one CAD object from a draft file by search string. The constructor validates and stores
 * the file name, the search string and an integer context. GetData opens the file with that
 * context, calls GetCADObject and returns the result in a serialized CADObjectMessage, closing the
 * document in finally.
 */
using System;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;
using SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide.DraftFileNameSharings;
using SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class GetCADObjectMessage : BaseDOCsMessage
    {
        /// <summary>
        /// Forwarded to OpenDocument and used nowhere else in this class.
        /// </summary>
        private readonly int _context;

        public GetCADObjectMessage(string draftFileName, string searchString, int context) : base(Guid.Empty)
        {
            // A null or empty file name or search string is rejected before the message can be
            // sent.
            if (string.IsNullOrEmpty(draftFileName))
                throw new ArgumentException(nameof(draftFileName));
            if (string.IsNullOrEmpty(searchString))
                throw new ArgumentException(nameof(searchString));

            this._context = context;
            this.DraftFileName = draftFileName;
            this.SearchString = searchString;
        }

        public string DraftFileName { get; private set; }

        public string SearchString { get; private set; }

        public override byte[] GetData(object control, IFilePreviewPluginCallback callback)
        {
            SharedDocument document = SharedDocument.OpenDocument(DraftFileName, this._context, true);
            try
            {
                var result = document.GetCADObject(SearchString);
                // A message is built even when the result is null, so the caller receives reply
                // bytes rather than null.
                return new CADObjectMessage(result).Serialize();
            }
            catch
            {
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
