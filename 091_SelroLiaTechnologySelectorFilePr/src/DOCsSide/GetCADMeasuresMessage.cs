/*
 * Asks a document for a measure over several objects. GetData opens DocumentFileName and passes
 * the whole SearchStringCollection and MeasuredParameter to GetMeasure in one call. It returns the
 * result as a serialized CADMeasureMessage, and the document is closed in finally.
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
    public class GetCADMeasuresMessage : BaseDOCsMessage
    {
        /// <summary>
        /// No arguments are checked here, so null or empty values reach OpenDocument and GetMeasure
        /// exactly as given.
        /// </summary>
        public GetCADMeasuresMessage(string documentFileName, string[] searchStrings, string measuredParameter) :
            base(Guid.Empty)
        {
            this.SearchStringCollection = searchStrings;
            this.DocumentFileName = documentFileName;
            this.MeasuredParameter = measuredParameter;
        }

        /// <summary>
        /// These get-only properties are assigned once in the constructor and cannot change
        /// afterwards.
        /// </summary>
        public string[] SearchStringCollection { get; }

        public string DocumentFileName { get; }

        public string MeasuredParameter { get; }

        public override byte[] GetData(object control, IFilePreviewPluginCallback callback)
        {
            SharedDocument document = SharedDocument.OpenDocument(DocumentFileName, null, true);
            try
            {
                var result = document.GetMeasure(SearchStringCollection, MeasuredParameter);
                return new CADMeasureMessage(result).Serialize();
            }
            catch
            {
                // Exceptions propagate unchanged after the finally block has closed the document.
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
