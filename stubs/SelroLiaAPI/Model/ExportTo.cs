// Stand-in for SelroLiaAPI (the CAD program's API): export classes.
// With no CAD kernel, an export writes a small text file that names the exporter and the pages
// or bodies it was given, so the caller's file handling can run.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SelroLia.Model
{
    public abstract class ExportTo
    {
        protected ExportTo(Document document)
        {
            Document = document ?? throw new ArgumentNullException(nameof(document));
        }

        public Document Document { get; }

        public bool OpenExportFile { get; set; }

        /// <summary>
        /// In this stub no subclass setting reaches the written file, whether page list,
        /// resolution, size, raster conversion, facet accuracy, body kinds or OpenExportFile; only
        /// the class name and what Describe returns are written.
        /// </summary>
        public bool Export(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || Document.IsClosed)
                return false;
            var content = Describe();
            if (content == null)
                return false;
            File.WriteAllText(fileName, GetType().Name + Environment.NewLine + content);
            return true;
        }

        protected virtual string Describe() => string.Empty;

        protected static string DescribePages(IEnumerable<Page> pages) =>
            string.Join(Environment.NewLine, pages.Select(p => p.Name));
    }

    public abstract class ExportToACAD : ExportTo
    {
        protected ExportToACAD(Document document) : base(document)
        {
        }

        public List<Page> ExportPages { get; set; } = new List<Page>();

        protected override string Describe() => ExportPages.Count == 0 ? null : DescribePages(ExportPages);
    }

    public class ExportToDXF : ExportToACAD
    {
        public ExportToDXF(Document document) : base(document)
        {
        }
    }

    public class ExportToDWG : ExportToACAD
    {
        public ExportToDWG(Document document) : base(document)
        {
        }
    }

    public class ExportToDXB : ExportToACAD
    {
        public ExportToDXB(Document document) : base(document)
        {
        }
    }

    public class ExportToPDF : ExportTo
    {
        public ExportToPDF(Document document) : base(document)
        {
        }

        public List<Page> ExportPages { get; set; } = new List<Page>();

        public bool ConvertToRaster { get; set; }

        protected override string Describe() => ExportPages.Count == 0 ? null : DescribePages(ExportPages);
    }

    /// <summary>
    /// Raster export of one page; the image format follows the file extension.
    /// </summary>
    public class ExportToBitmap : ExportTo
    {
        public ExportToBitmap(Document document) : base(document)
        {
        }

        public Page Page { get; set; }

        public float Resolution { get; set; } = 96;

        public int Width { get; set; }

        public int Height { get; set; }

        protected override string Describe() => Page == null ? null : DescribePages(new[] { Page });
    }

    /// <summary>
    /// This class has no Describe override, so its file holds only the class name, and Export
    /// returns true whenever a file name is given and the document is open.
    /// </summary>
    public class ExportToGRB : ExportTo
    {
        public ExportToGRB(Document document) : base(document)
        {
        }

        public FacetParameters FacetParameters { get; set; }
    }

    /// <summary>
    /// The facet accuracy a document is saved with.
    /// </summary>
    public class FacetParameters
    {
        public SelroLia.Configuration.FacetType Type { get; private set; }

        public static FacetParameters Create(SelroLia.Configuration.FacetType type) => new FacetParameters { Type = type };
    }

    /// <summary>
    /// Export of one page to a vector picture (the CAD's own, EMF or WMF).
    /// </summary>
    public abstract class ExportToPicture : ExportTo
    {
        protected ExportToPicture(Document document) : base(document)
        {
        }

        public Page Page { get; set; }

        protected override string Describe() => Page == null ? null : DescribePages(new[] { Page });
    }

    public class ExportToBMF : ExportToPicture
    {
        public ExportToBMF(Document document) : base(document)
        {
        }
    }

    public class ExportToMetafile : ExportToPicture
    {
        public ExportToMetafile(Document document) : base(document)
        {
        }
    }

    public class ExportToMetafileWMF : ExportToPicture
    {
        public ExportToMetafileWMF(Document document) : base(document)
        {
        }
    }

    public class ExportToDXF3D : ExportToACAD
    {
        public ExportToDXF3D(Document document) : base(document)
        {
        }
    }

    public class ExportToInventor : ExportTo3dCommon
    {
        public ExportToInventor(Document document) : base(document)
        {
        }
    }

    public class ExportToParasolid : ExportTo3dCommon
    {
        public ExportToParasolid(Document document) : base(document)
        {
        }
    }

    public class ExportToRhino : ExportTo3dCommon
    {
        public ExportToRhino(Document document) : base(document)
        {
        }
    }

    public class ExportToVRML : ExportTo3dCommon
    {
        public ExportToVRML(Document document) : base(document)
        {
        }
    }

    public class ExportToX3D : ExportTo3dCommon
    {
        public ExportToX3D(Document document) : base(document)
        {
        }
    }

    public enum ExportTo3dColorSource
    {
        Default,
        Material,
        Body
    }

    public enum ExportTo3dMode
    {
        Default,
        Assembly,
        Part
    }

    public abstract class ExportTo3dCommon : ExportTo
    {
        protected ExportTo3dCommon(Document document) : base(document)
        {
        }

        public bool Export3DPictures { get; set; }
        public bool ExportContours { get; set; }
        public bool ExportCurves { get; set; }
        public bool ExportSheetBodies { get; set; }
        public bool ExportSolidBodies { get; set; }
        public bool ExportWelds { get; set; }
        public bool ExportWireBodies { get; set; }
        public bool SimplifyGeometry { get; set; }
        public ExportTo3dColorSource ColorSource { get; set; }
        public ExportTo3dMode Mode { get; set; }

        protected override string Describe() => Document.Bodies.Count == 0 ? null : Document.Bodies.Count + " bodies";
    }

    public class ExportToStep : ExportTo3dCommon
    {
        public ExportToStep(Document document) : base(document)
        {
        }

        public bool Export3DNodes { get; set; }
    }

    public class ExportToIGES : ExportTo3dCommon
    {
        public ExportToIGES(Document document) : base(document)
        {
        }
    }

    public class ExportToACIS : ExportTo3dCommon
    {
        public ExportToACIS(Document document) : base(document)
        {
        }
    }

    public class ExportToJT : ExportTo3dCommon
    {
        public ExportToJT(Document document) : base(document)
        {
        }

        public bool Export3DNodes { get; set; }
    }

    public class ExportToPRC : ExportTo3dCommon
    {
        public ExportToPRC(Document document) : base(document)
        {
        }

        public bool Export3DNodes { get; set; }
    }

    public class ExportToSTL : ExportTo3dCommon
    {
        public ExportToSTL(Document document) : base(document)
        {
        }
    }

    /// <summary>
    /// glTF export; a ".glb" file name gives the binary form.
    /// </summary>
    public class ExportToGLTF : ExportTo3dCommon
    {
        public ExportToGLTF(Document document) : base(document)
        {
        }

        public bool Export3DNodes { get; set; }
    }

    public class ExportToPDF3D : ExportTo
    {
        public ExportToPDF3D(Document document) : base(document)
        {
        }

        public bool Material { get; set; }
        public bool Texture { get; set; }
        public bool Layers { get; set; }
        public bool Attributes { get; set; }
        public bool Edges { get; set; }

        protected override string Describe() => Document.Bodies.Count == 0 ? null : Document.Bodies.Count + " bodies";
    }
}

namespace SelroLia.Configuration
{
    public enum FacetType
    {
        Default,
        Low,
        Medium,
        High
    }
}
