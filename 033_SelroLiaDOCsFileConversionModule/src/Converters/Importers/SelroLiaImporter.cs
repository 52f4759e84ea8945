/*
 * Picks an importer by the source file's extension and forwards both Convert overloads to it. The
 * constructor creates the two importers once from the same parameters reader; GetImporter chooses
 * between them on each call. A file without an extension produces an empty result instead of an
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters;
using SelroLia.DOCs.FileConversionModule.SelroLiaCadBase;

namespace SelroLia.DOCs.FileConversionModule.SelroLiaCad.Converters.Importers
{
    internal class SelroLiaImporter : ITFlexImporter
    {
        private readonly SelroLiaCommonImporter _commonImporter;
        private readonly SelroLiaAutoCADImporter selroLiaAutoCADImporter;

        /// <summary>
        /// Нет необходимости добавлять префикс для результирующего файла.
        /// </summary>
        public string Prefix => String.Empty;

        /// <summary>
        /// Both importers are built up front and reused for every call.
        /// </summary>
        public SelroLiaImporter(CombinedParametersReader parametersReader)
        {
            _commonImporter = new SelroLiaCommonImporter(parametersReader);
            selroLiaAutoCADImporter = new SelroLiaAutoCADImporter(parametersReader);
        }

        public ICollection<string> Convert(
            string convertibleFile,
            string format,
            string saveFolder,
            string fileName,
            string prototypeFile)
        {
            var importer = GetImporter(convertibleFile);
            if (importer == null)
            {
                // No importer for this file, so an empty collection is returned and nothing is
                // written.
                return Array.Empty<string>();
            }

            return importer.Convert(convertibleFile, format, saveFolder, fileName, prototypeFile);
        }

        public ICollection<string> Convert(string convertibleFile, string format, string saveFolder, string fileName)
        {
            var importer = GetImporter(convertibleFile);
            if (importer == null)
            {
                return Array.Empty<string>();
            }

            // The selected importer is called through its four-argument Convert, which for the
            // common importer means no prototype.
            return ((IConverter)importer).Convert(convertibleFile, format, saveFolder, fileName);
        }

        /// <summary>
        /// The extension is compared case-insensitively: "plan.DXF" selects the AutoCAD importer,
        /// "part.step" selects the common importer, and "README" gives null.
        /// </summary>
        private ITFlexImporter GetImporter(string convertibleFile)
        {
            string extension = Path.GetExtension(convertibleFile);

            if (string.IsNullOrEmpty(extension))
            {
                return null;
            }
            else if (extension.Equals(".dwg", StringComparison.InvariantCultureIgnoreCase)
                    || extension.Equals(".dxf", StringComparison.InvariantCultureIgnoreCase))
            {
                return selroLiaAutoCADImporter;
            }

            // Any non-empty extension other than .dwg or .dxf goes to the common importer.
            return _commonImporter;
        }
    }
}
