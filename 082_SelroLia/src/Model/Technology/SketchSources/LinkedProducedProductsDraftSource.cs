/*
 * Supplies sketch files from the produced parts of the process that owns the selected element. It
 * also reads CAD variables from the chosen file. The element's parents are walked up to the
 * structured process, and the linked files of each object in its produced parts group are
 * collected. Each file is then wrapped in an adapter.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.FilePreview;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.Model.Technology.Common.Adapters;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.Common.Services;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.SketchSources
{
    /// <summary>
    /// Представляет источник эскиза чертежа для связанных с технологическим объектом ДСЕ,
    /// участвующих в производстве изделия.
    /// </summary>
    internal class LinkedProducedProductsDraftSource : ISketchDataProvider
    {
        public string SourceNameForExpression => "ДСЕ";

        public IFileObject CurrentSourceFile { get; set; }

        public IReadOnlyList<IFileObject> GetFiles(TechnologyElement selectedReferenceObject)
        {
            var structuredTechnologicalProcess = selectedReferenceObject;
            // Walks up the parents until a StructuredTechnologicalProcess is reached. An element
            // that is already a process stops the loop at once.
            while (structuredTechnologicalProcess is not StructuredTechnologicalProcess)
            {
                structuredTechnologicalProcess = structuredTechnologicalProcess.Parent as TechnologyElement;
            }

            var uniqueFiles = new List<FileObject>();
            var structuredGroupDse = ((StructuredTechnologicalProcess)structuredTechnologicalProcess).ProducedDSEGroup;
            foreach (var groupDseObject in structuredGroupDse.Objects)
            {
                // Files are added in group order with no check for repeats, so a file linked to
                // two objects appears twice.
                uniqueFiles.AddRange(groupDseObject.GetAllLinkedFiles());
            }

            return uniqueFiles
                .Select(file => new FileObjectAdapter(file))
                .ToList();
        }

        public IReadOnlyList<IVariable> GetVariables()
        {
            // With no file chosen an empty array is returned, and no CAD provider is created.
            if (CurrentSourceFile is null)
            {
                return System.Array.Empty<IVariable>();
            }

            // The provider is built on the connection of the file's reference and reads variables
            // from the file's local path.
            return CadDocumentDataProvider
                .Create(CurrentSourceFile.GetCoreObject().Reference.Connection, CurrentSourceFile)
                .GetVariables(CurrentSourceFile.LocalPath);
        }

        public override string ToString() => "Изготавливаемые ДСЕ";
    }
}
