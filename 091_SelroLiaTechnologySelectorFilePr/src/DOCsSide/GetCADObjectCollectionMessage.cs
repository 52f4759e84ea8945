/*
 * Resolves a list of search strings against one draft file. GetData opens the file once, calls
 * FindCADObject for each string in order and collects every non-null hit into a
 * CADObjectCollectionMessage. Strings that match nothing are skipped, so the reply can be shorter
 * than the request and does not show which entry missed.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Model.FilePreview.CADInteraction;
using SelroLia.DOCs.Model.FilePreview.Contract;
using SelroLia.DOCs.Model.FilePreview.DocumentSharing;
using SelroLia.Technology.SelectorFilePreviewPlugin.Common;
using SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide.DraftFileNameSharings;
using SelroLia.Technology.SelectorFilePreviewPlugin.FilePreviewSide;

namespace SelroLia.Technology.SelectorFilePreviewPlugin.DOCsSide
{
    [Serializable]
    public class GetCADObjectCollectionMessage : BaseDOCsMessage
    {
        public string DraftFileName { get; private set; }
        
        public List<string> SearchStringCollection { get; private set; }
        
        public GetCADObjectCollectionMessage(string draftFileName, List<string> searchStringCollection) :
            base(Guid.Empty)
        {
            // Only the file name is checked; the search list may be null or empty.
            if (string.IsNullOrEmpty(draftFileName))
                throw new ArgumentException(nameof(draftFileName));

            this.DraftFileName = draftFileName;
            this.SearchStringCollection = searchStringCollection;
        }

        public override byte[] GetData(object control, IFilePreviewPluginCallback callback)
        {
            SharedDocument document =
                SharedDocument.OpenDocument(this.DraftFileName, null, true);
            try
            {
                var result = new List<CADObjectInfo>();
                // An empty list yields an empty collection message. A null list throws here, and
                // finally still closes the document.
                foreach (var item in this.SearchStringCollection)
                {
                    var searchResult = document.FindCADObject(item);
                    // For example, with the search strings [a, b, c] where only b matches, the
                    // reply holds one object.
                    if (searchResult != null)
                        result.Add(searchResult);
                }

                return new CADObjectCollectionMessage(result).Serialize();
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
