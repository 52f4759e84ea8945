/*
 * Looks up one CAD object by search string in a draft file. The constructor validates and stores
 * the file name, the search string and an integer context. GetData opens a SharedDocument with
 * that context, runs FindCADObject and closes the document again. The reply is a serialized
 * FoundCADObjectMessage, or null when nothing matches.
 */
using System;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;
using SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide.DraftFileNameSharings;
using SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class FindCADObjectMessage : BaseDOCsMessage
    {
        /// <summary>
        /// Passed to SharedDocument.OpenDocument as its second argument and used nowhere else in
        /// this class.
        /// </summary>
        private readonly int _context;

        public FindCADObjectMessage(string draftFileName, string searchString, int context) : base(Guid.Empty)
        {
            // A null or empty file name or search string is rejected here, so GetData can rely on
            // both being set.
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
            SharedDocument document = SharedDocument.OpenDocument(DraftFileName, _context, true);
            try
            {
                var foundObject = document.FindCADObject(SearchString);
                // A miss returns null bytes rather than a wrapped empty message.
                return foundObject == null
                    ? null
                    : new FoundCADObjectMessage(foundObject).Serialize();
            }
            finally
            {
                // The finally block closes the document whether the lookup returns or throws.
                if (document != null)
                    SharedDocument.CloseDocument(document);
            }
        }
    }
}
