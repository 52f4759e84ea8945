// Stand-in for SelroLiaAPI (the CAD program's API): what the preview control (081) uses of a
// document: its selection, views, printing and saving, parameters, and the 2D objects the preview
// writes (multiline texts with tables and form-limit symbols, fragments fixed by points or named
// nodes). Plain holders: nothing is drawn, printed or laid out, and documents exist only in a
// session, which the stand-in refuses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia
{
    /// <summary>
    /// An event of a document (its selection changed...).
    /// </summary>
    public class DocumentEventArgs : EventArgs
    {
        public DocumentEventArgs(Model.Document document)
        {
            Document = document;
        }

        public Model.Document Document { get; }
    }
}

namespace SelroLia.Model
{
    public partial class Document
    {
        public SelectionContainer Selection { get; } = new SelectionContainer();

        public View ActiveView { get; set; }

        public IEnumerable<FileLink> FileLinks => Objects.OfType<FileLink>();

        public void Redraw()
        {
        }

        public void Print(PrintOptions options)
        {
            throw new InvalidOperationException("No printer is served by the CAD stand-in");
        }

        public void Save(SaveOptions options)
        {
            Save();
        }

        /// <summary>
        /// Saves a copy under another name; the document keeps its own.
        /// </summary>
        public bool SaveCopy(string fileName)
        {
            System.IO.File.WriteAllText(fileName, "grb " + FileName);
            return true;
        }
    }

    /// <summary>
    /// The selected objects of a document, in the order they were selected.
    /// </summary>
    public class SelectionContainer
    {
        private readonly List<ModelObject> _objects = new List<ModelObject>();

        public int GetSize() => _objects.Count;

        public ModelObject GetAt(int index) => _objects[index];

        public ModelObject[] GetAllObjects() => _objects.ToArray();

        public void Select(ModelObject modelObject)
        {
            if (!_objects.Contains(modelObject))
                _objects.Add(modelObject);
        }

        public void DeselectAll() => _objects.Clear();

        public void BeginSelection()
        {
        }

        public void EndSelection()
        {
        }
    }

    /// <summary>
    /// The object types a selection with the mouse may pick (by the types' names).
    /// </summary>
    public class SelectionFilter : IDisposable
    {
        private readonly HashSet<string> _enabledTypes = new HashSet<string>();

        public void DisableAllTypes() => _enabledTypes.Clear();

        public void Enable(Enum type) => _enabledTypes.Add(type.ToString());

        public bool IsEnabled(ObjectType type) => _enabledTypes.Contains(type.ToString());

        public void Dispose() => _enabledTypes.Clear();
    }

    public class PrintOptions
    {
    }

    public class SaveOptions
    {
        public bool ShowNomenclatureDialog { get; set; } = true;
    }

    public class View
    {
    }

    /// <summary>
    /// A value of a parameter of an object (an angle, a fragment's real variable).
    /// </summary>
    public struct Parameter
    {
        public Parameter(double value)
        {
            Value = value;
        }

        public double Value { get; set; }

        public static implicit operator Parameter(double value) => new Parameter(value);
    }
}

namespace SelroLia.Model.Model2D
{
    public class View2D : View
    {
        public Page BasePage { get; set; }

        public System.Drawing.SizeF ZoomRectangle { get; set; }
    }

    public partial class ParaFormat
    {
        public enum Just
        {
            Left,
            Center,
            Right,
            Full
        }

        public Just HorJustification { get; set; }
    }

    public partial struct Table
    {
        public struct CreationSettings
        {
            public CreationSettings(uint columnCount, uint rowCount)
            {
                ColumnCount = columnCount;
                RowCount = rowCount;
            }

            public uint ColumnCount { get; }

            public uint RowCount { get; }
        }

        public void InsertText(uint cell, uint position, string text)
        {
            if (cell >= CellCount)
                throw new ArgumentOutOfRangeException(nameof(cell));
        }
    }

    public partial class RichText
    {
        public Table CreateTable(Table.CreationSettings settings)
        {
            var table = new Table(this, (int)settings.ColumnCount, (int)(settings.ColumnCount * settings.RowCount));
            _tables.Add(table);
            return table;
        }

        public void InsertParagraph() => Selection = Environment.NewLine;

        public void InsertImage(FileLink imageLink) => Selection = imageLink.FilePath;

        public void InsertFormLimitsSymbol(FormlimitsBase formlimits) => Selection = formlimits.Datum;
    }

    /// <summary>
    /// A text of several lines placed at a point.
    /// </summary>
    public class MultilineText : RichText
    {
        public MultilineText(Document document) : base(document)
        {
        }

        public Parameter X { get; set; }

        public Parameter Y { get; set; }
    }

    public class FontStyle
    {
        public string FontName { get; set; }

        public double Size { get; set; }
    }

    /// <summary>
    /// A form-limits (tolerance frame) symbol.
    /// </summary>
    public class FormlimitsBase : ModelObject
    {
        public FormlimitsBase(Document document) : base(document)
        {
        }

        public string Datum { get; set; }

        public FontStyle FontStyle { get; } = new FontStyle();

        public Parameter X { get; private set; }

        public Parameter Y { get; private set; }

        public void SetPoint(Parameter x, Parameter y)
        {
            X = x;
            Y = y;
        }
    }

    /// <summary>
    /// A named node of a fragment, to fix another fragment to.
    /// </summary>
    public class NamedFragmentNode : ModelObject
    {
        public NamedFragmentNode(Document document, Fragment fragment, string nodeName) : base(document)
        {
            Fragment = fragment;
            Name = nodeName;
        }

        public Fragment Fragment { get; }
    }

    public partial class Fragment
    {
        // Fixing points are numbered from 1.
        private readonly Dictionary<int, (double X, double Y)> _fixingPoints = new Dictionary<int, (double X, double Y)>();
        private readonly Dictionary<int, NamedFragmentNode> _fixingNodes = new Dictionary<int, NamedFragmentNode>();

        public Fragment(Document document, string filePath) : this(new FileLink(document, filePath))
        {
        }

        public double GetFixingX(int index) => _fixingPoints.TryGetValue(index, out var point) ? point.X : 0;

        public double GetFixingY(int index) => _fixingPoints.TryGetValue(index, out var point) ? point.Y : 0;

        public void SetFixingPoint(int index, double x, double y)
        {
            _fixingNodes.Remove(index);
            _fixingPoints[index] = (x, y);
        }

        public void SetFixingNode(int index, NamedFragmentNode node)
        {
            _fixingPoints.Remove(index);
            _fixingNodes[index] = node;
        }

        /// <summary>
        /// Gives the fragment's variables the values of the assembly's variables of the same name.
        /// </summary>
        public void AssignAssemblyVariables()
        {
            foreach (var value in VariableValues)
            {
                var variable = Document?.FindVariable(value.Name);
                if (variable == null)
                    continue;
                if (variable.IsText)
                    value.TextValue = variable.TextValue;
                else
                    value.RealValue = variable.RealValue;
            }
        }

        /// <summary>
        /// Creates the 3D fragment of this 2D fragment's document.
        /// </summary>
        public Model3D.Fragment3D Create3DFragment() => new Model3D.Fragment3D(FileLink);
    }
}
