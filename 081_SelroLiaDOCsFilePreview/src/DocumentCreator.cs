/*
 * Creates a new model document, using a Default.grb file beside the executing assembly as its
 * template when present, otherwise a blank document from NewDocument(false, false).
 */
using System.IO;
using System.Reflection;
using SelroLia.Model;

namespace SelroLia.DOCsFilePreview
{
    public static class DocumentCreator
    {
        #region Constants

        private const string DefaultGrb = "Default.grb";

        #endregion

        #region Static methods

        public static Document CreateNewDocument()
        {
            string fileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), DefaultGrb);

            return !File.Exists(fileName) ?
                    Application.NewDocument(false, false) :
                    Application.NewDocument(fileName);
        }

        #endregion
    }
}
