/*
 * Collects what an export needs (a document, a target file name, an export class name and optional
 * properties) and sends it to the server in one ExportDocument call.
 */
namespace SelroLia.CAD.Server.Model
{
    public class DocumentExportContext
    {
        private DocumentExportProperties _properties;

        public DocumentExportContext()
        { }

        public DocumentExportContext(Document document, string exportToClassName, string fileName)
        {
            Document = document;
            ExportToClassName = exportToClassName;
            FileName = fileName;
        }

        public Document Document { get; set; }
        public string FileName { get; set; }
        public string ExportToClassName { get; set; }

        /// <summary>
        /// Created on first access, so merely reading Properties makes Export send a list, even an
        /// empty one.
        /// </summary>
        public DocumentExportProperties Properties
        {
            get
            {
                if ( _properties == null )
                    _properties = new DocumentExportProperties();

                return _properties;
            }
        }

        public void Export()
        {
            // Sends null properties when Properties was never read. Document must be set before
            // calling.
            Document.Connection.Proxy.ExportDocument( Document.Handle, FileName, ExportToClassName, _properties == null ? null : Properties.ToContractList() );
        }
    }
}
