/*
 * Opens documents through Application.OpenDocument with the given visibility and read-only flags,
 * and closes them with Document.Close.
 */
using SelroLia.Model;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Providers
{
    internal class CadDocumentProvider: ICadDocumentProvider
    {
        public void DocumentClose(Document document)
        {
            document.Close();
        }

        public Document GetDocument(string fileName, bool visible, bool readOnly)
        {
            return Application.OpenDocument(fileName, visible, readOnly);
        }
    }
}
