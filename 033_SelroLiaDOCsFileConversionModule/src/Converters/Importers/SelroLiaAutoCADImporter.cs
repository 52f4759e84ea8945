/*
 * Builds one native document from a drawing file: it opens a blank document, or one based on the
 * prototype file, imports the drawing into it through ImportFromACAD, then saves it to the save
 * folder. The file name comes from CreateName and the extension from the format. The document is
 * closed after a failed import and after saving, and the single saved path is returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters.Importers
{
    /// <summary>
    /// Imports an AutoCAD drawing (dwg, dxf) into a new document, or into one based on the
    /// prototype file, and saves one native document.
    /// </summary>
    internal class SelroLiaAutoCADImporter : ConverterBase, ITFlexImporter
    {
        public SelroLiaAutoCADImporter(CombinedParametersReader parametersReader)
            : base(parametersReader)
        {
        }

        public override ICollection<string> Convert(string convertibleFile, string format, string saveFolder, string fileName)
        {
            // A null prototype makes the overload below start from a new blank document.
            return Convert(convertibleFile, format, saveFolder, fileName, null);
        }

        public ICollection<string> Convert(
            string convertibleFile,
            string format,
            string saveFolder,
            string fileName,
            string prototypeFile)
        {
            var prototype = string.IsNullOrEmpty(prototypeFile) ? Application.NewDocument(true, false) : Application.NewDocument(prototypeFile, false);
            var import = new SelroLia.Model.ImportFromACAD(prototype);

            if (!import.Import(convertibleFile))
            {
                // Closing before the throw keeps the rejected document from staying open.
                prototype.Close();
                throw new InvalidOperationException($"Error opening {convertibleFile}");
            }

            fileName = CreateName(convertibleFile, fileName);
            // For example, folder "out", name "plan" and format "x" give "out\plan.x"; a format
            // given with a leading dot would give "plan..x".
            var savePath = Path.Combine(saveFolder, fileName + "." + format);

            try
            {
                prototype.SaveAs(savePath);
            }
            finally
            {
                // The finally block closes the document even when SaveAs throws.
                prototype.Close();
            }

            return new[]
            {
                savePath
            };
        }
    }
}
