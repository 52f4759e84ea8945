// Stand-in for SelroLiaAPI (the CAD program's API): documents, pages and regeneration.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.Model
{
    public partial class Document
    {
        public Document(string fileName)
        {
            FileName = fileName;
        }

        public string FileName { get; private set; }

        public List<Page> Pages { get; } = new List<Page>();

        public List<Body> Bodies { get; } = new List<Body>();

        public bool IsClosed { get; private set; }

        public List<Page> GetPages() => Pages;

        public Page ActivePage { get; set; }

        public bool IsDisposed => IsClosed;

        public bool Changed { get; private set; }

        private string _changes;

        /// <summary>
        /// Whether changes begun by BeginChanges are neither ended nor cancelled yet.
        /// </summary>
        public bool IsChanging() => _changes != null;

        // The document's objects by kind (the older API's collections and the newer one's Get* calls).
        public List<ModelObject> Objects { get; } = new List<ModelObject>();

        public DocumentAttributes Attributes { get; } = new DocumentAttributes();
        public DocumentAttributes GetAttributes() => Attributes;
        public IEnumerable<Model2D.Fragment> Fragments => Objects.OfType<Model2D.Fragment>();
        public IEnumerable<Model2D.Fragment> GetFragments() => Fragments;
        public IEnumerable<Variable> Variables => Objects.OfType<Variable>();
        public IEnumerable<Variable> GetVariables() => Variables;
        public IEnumerable<Model2D.Text> Texts => Objects.OfType<Model2D.Text>();
        public IEnumerable<Model2D.Text> GetTexts() => Texts;
        public IEnumerable<Model2D.Picture> Pictures => Objects.OfType<Model2D.Picture>();
        public IEnumerable<Model2D.Picture> GetPictures() => Pictures;
        public IEnumerable<Model3D.Operation> Operations => Model3D.Document3D.GetOperations(this);
        public IEnumerable<ModelObject> Workplanes => Model3D.Document3D.GetWorkplanes(this);
        public IEnumerable<ModelObject> Nodes3D => Model3D.Document3D.GetNodes3D(this);
        public IEnumerable<Model3D.LCS> LCSs => Model3D.Document3D.GetLCSs(this);
        public IEnumerable<Model3D.Fragment3D> Fragments3D => Model3D.Document3D.GetFragments3D(this);
        public IEnumerable<ModelObject> FixingVectors => Enumerable.Empty<ModelObject>();
        public IEnumerable<ModelObject> GetFixingVectors() => FixingVectors;
        public Structure.StructureElements StructureElements { get; } = new Structure.StructureElements();

        public ModelObject GetObjectByID(uint id) => Objects.FirstOrDefault(o => o.ID == id);
        public ModelObject GetObjectById(ObjectId id) => GetObjectByID((uint)id);
        public ModelObject GetObjectByName(string name) => Objects.FirstOrDefault(o => o.Name == name);
        public Variable FindVariable(string name) => Variables.FirstOrDefault(v => v.Name == name);
        public IEnumerable<Database> GetDatabases() => Objects.OfType<Database>();

        /// <summary>
        /// Adds a page made from the named page template (here: an empty page of the sheet kind
        /// named after it).
        /// </summary>
        public Page CreatePage(string templateName)
        {
            var page = new Page(templateName, PageType.Normal);
            Pages.Add(page);
            return page;
        }

        // The document's exporters (the older API's properties).
        public ExportToBitmap ExportToBitmap => new ExportToBitmap(this);
        public ExportToBMF ExportToBMF => new ExportToBMF(this);
        public ExportToMetafile ExportToMetafile => new ExportToMetafile(this);
        public ExportToMetafileWMF ExportToMetafileWMF => new ExportToMetafileWMF(this);
        public ExportToDWG ExportToDWG => new ExportToDWG(this);
        public ExportToDXF ExportToDXF => new ExportToDXF(this);
        public ExportToDXF3D ExportToDXF3D => new ExportToDXF3D(this);
        public ExportToIGES ExportToIGES => new ExportToIGES(this);
        public ExportToInventor ExportToInventor => new ExportToInventor(this);
        public ExportToParasolid ExportToParasolid => new ExportToParasolid(this);
        public ExportToRhino ExportToRhino => new ExportToRhino(this);
        public ExportToSTL ExportToSTL => new ExportToSTL(this);
        public ExportToVRML ExportToVRML => new ExportToVRML(this);

        // The document's macros (by full name: namespace, class and method).
        public List<string> MacroNames { get; } = new List<string>();

        public bool MacroExists(string name) => MacroNames.Contains(name);

        public void RunMacro(string name)
        {
            if (!MacroExists(name))
                throw new ArgumentException(name);
        }

        public void Save()
        {
            SaveAs(FileName);
        }

        public void ApplyChanges()
        {
            Changed = false;
        }

        public void CancelChanges()
        {
            _changes = null;
        }

        public void Dispose()
        {
            Close();
        }

        public void Regenerate(RegenerateOptions options)
        {
        }

        public void BeginChanges(string name)
        {
            _changes = name ?? string.Empty;
        }

        public void EndChanges()
        {
            _changes = null;
        }

        public void DeleteObjects(ObjectArray objects, DeleteOptions options)
        {
        }

        public void SaveAs(string fileName)
        {
            System.IO.File.WriteAllText(fileName, "grb " + FileName);
            FileName = fileName;
        }

        public void Close()
        {
            IsClosed = true;
        }
    }

    public enum PageType
    {
        Normal,
        WorkPlane,
        Dialog,
        Auxiliary,
        Text,
        BillOfMaterials,
        Circuit,
        Projection,
        Drawing = Normal,
        Sheet = Normal,
        Fragment2D = Auxiliary
    }

    public partial class Page : ModelObject
    {
        public Page(Document document) : this(null, PageType.Normal)
        {
            document?.Pages.Add(this);
        }

        public Page(string name, PageType pageType) : base(null)
        {
            Name = name;
            PageType = pageType;
        }

        public PageType PageType { get; }

        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
        public System.Drawing.RectangleF Rectangle => System.Drawing.RectangleF.FromLTRB((float)Left, (float)Top, (float)Right, (float)Bottom);
        public int Rank { get; set; }
        public System.Drawing.SizeF DrawingLimits => new System.Drawing.SizeF((float)(Right - Left), (float)(Top - Bottom));
        public bool Visible { get; set; } = true;
    }

    public class Body
    {
    }

    /// <summary>
    /// A database of a document: a named table of records, one value a column.
    /// </summary>
    public class Database : ModelObject
    {
        public Database(Document document) : base(document)
        {
        }

        public List<string> Columns { get; } = new List<string>();

        public List<object[]> Records { get; } = new List<object[]>();
    }

    public class RegenerateOptions
    {
        public bool Full { get; set; }
        public bool UpdateAllLinks { get; set; }
        public bool Projections { get; set; }
        public bool UpdateBillOfMaterials { get; set; }
        public bool UpdateDrawingViews { get; set; }
        public bool UpdateProductStructures { get; set; }
    }

    public enum ObjectType
    {
        Unknown,
        ModelImportedOper,
        Element,
        Fragment,
        Fragment3D,
        LCS,
        Connector
    }

    public class ObjectArray : List<object>
    {
        public ObjectArray()
        {
        }

        public ObjectArray(IEnumerable<object> objects) : base(objects)
        {
        }

        public ObjectArray(IEnumerable<ModelObject> objects) : base(objects)
        {
        }

        public ObjectArray(ModelObject modelObject)
        {
            Add(modelObject);
        }

        public void Add(ModelObject modelObject) => base.Add(modelObject);
    }

    public class DeleteOptions
    {
        public DeleteOptions()
        {
        }

        public DeleteOptions(bool deleteDependentObjects)
        {
            DeleteDependentObjects = deleteDependentObjects;
        }

        public bool DeleteDependentObjects { get; set; }
    }
}
