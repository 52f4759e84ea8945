// Stand-in for SelroLiaAPI (the CAD program's API): what the preview control (081) asks of the
// application: its version, folder and product, hyperlinks and document requests. Requests that
// work on documents need a session, which the stand-in refuses.
using System;
using System.Collections.Generic;
using SelroLia.Model;

namespace SelroLia
{
    public static partial class Application
    {
        public enum ProductType
        {
            Standard,
            ProfessionalCAD
        }

        public static ProductType Product => ProductType.Standard;

        /// <summary>
        /// The version of the API assembly (of the stand-in here).
        /// </summary>
        public static Version Version => typeof(Application).Assembly.GetName().Version;

        /// <summary>
        /// The folder the API assembly is loaded from.
        /// </summary>
        public static string SystemPath => System.IO.Path.GetDirectoryName(typeof(Application).Assembly.Location);

        public static void RunHyperlink(string uri, Document document)
        {
            CheckSession();
        }

        public static bool ExecuteDocumentRequest(DocumentRequest request, out string requestId)
        {
            CheckSession();
            requestId = null;
            return false;
        }
    }

    /// <summary>
    /// A request to the document shown in a control: the commands to run in order.
    /// </summary>
    public class DocumentRequest
    {
        public List<DocumentRequestCommand> Commands { get; } = new List<DocumentRequestCommand>();
    }

    public enum DocumentRequestCommand
    {
        InsertFragment2D,
        InsertFragment3D,
        SelectObjects,
        DeselectObjects
    }
}
