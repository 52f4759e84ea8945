// Stand-in for SelroLiaAPI (the CAD program's API): import classes.
// Documents exist only inside a CAD session, which the stand-in never grants, so these are
// reached only with a document the caller already has; the import itself reads nothing.
using System;

namespace SelroLia.Model
{
    public enum ImportFrom3dMode
    {
        Default,
        Assembly,
        Part
    }

    public enum ImportFrom3dOption
    {
        Default,
        Yes,
        No
    }

    public class ImportFrom3dCommon
    {
        private readonly Document _document;

        public ImportFrom3dCommon(Document document)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public bool AddBodyRecordsInProductStructure { get; set; }
        public bool CheckImportGeomerty { get; set; }
        public bool ImportAnotations { get; set; }
        public bool ImportHideBodies { get; set; }
        public bool ImportMeshBodies { get; set; }
        public bool ImportOnlyFromActiveFilter { get; set; }
        public bool ImportSheetBodies { get; set; }
        public bool ImportSolidBodies { get; set; }
        public bool ImportWireBodies { get; set; }
        public bool Sewing { get; set; }
        public bool UpdateProductStructure { get; set; }
        public double SewTolerance { get; set; }
        public bool SimplifyGeometry { get; set; }
        public bool ImportLayers { get; set; }
        public ImportFrom3dMode Mode { get; set; }
        public bool ImportThreads { get; set; }
        public bool ImportCoordinateSystems { get; set; }
        public bool ImportPlanes { get; set; }
        public bool CreateAssociativeLinks { get; set; }
        public string DefaultAnnotationFontName { get; set; }
        public bool OverrideAnnotationFont { get; set; }
        public bool RecognizeAnnotation { get; set; }
        public ImportFrom3dOption CreateAccurateEdges { get; set; }
        public ImportFrom3dOption Heal { get; set; }

        public bool Import(string fileName) => System.IO.File.Exists(fileName) && !_document.IsClosed;
    }

    /// <summary>
    /// Import of AutoCAD drawings (dwg, dxf) into a document.
    /// </summary>
    public class ImportFromACAD
    {
        private readonly Document _document;

        public ImportFromACAD(Document document)
        {
            _document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public bool Import(string fileName) => System.IO.File.Exists(fileName) && !_document.IsClosed;
    }
}
