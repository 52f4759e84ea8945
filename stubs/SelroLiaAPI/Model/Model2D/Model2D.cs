// Stand-in for SelroLiaAPI (the CAD program's API): 2D drawing objects (texts with their tables
// and formats, fragments, pictures, dimensions). Plain holders of the members callers use: no
// text layout or drawing; they exist only in documents, which need a session the stand-in refuses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.Model.Model2D
{
    public class Text : ModelObject
    {
        public Text(Document document) : base(document)
        {
        }

        public Page Page { get; set; }
    }

    public enum PositionProperties
    {
        PositionOnTop,
        PositionOnBottom
    }

    /// <summary>
    /// A formatted text: paragraphs, tables (cells numbered from 0 in row order) and inserted
    /// fragments, edited between BeginEdit and EndEdit at the selection or cursor.
    /// </summary>
    public partial class RichText : Text
    {
        private readonly List<Table> _tables = new List<Table>();

        public RichText(Document document) : base(document)
        {
        }

        public bool AutoUpdate { get; set; } = true;

        public bool TableOnly { get; set; }

        public CharFormat CharacterFormat { get; set; } = new CharFormat();

        public ParaFormat ParagraphFormat { get; set; } = new ParaFormat();

        internal string Selection { get; set; }

        /// <summary>
        /// BeginEdit and EndEdit do nothing in this stub, so each edit below takes effect at once,
        /// with or without them.
        /// </summary>
        public void BeginEdit()
        {
        }

        public void EndEdit()
        {
        }

        public Table? GetFirstTable() => _tables.Count == 0 ? (Table?)null : _tables[0];

        public Table? GetNextTable(Table table)
        {
            int index = _tables.IndexOf(table) + 1;
            return index > 0 && index < _tables.Count ? _tables[index] : (Table?)null;
        }

        /// <summary>
        /// The copy keeps only the column and cell counts of the source, not its contents, and is
        /// appended to the list. The list grows only here, so GetFirstTable gives null until a copy
        /// has been inserted.
        /// </summary>
        public Table InsertCopyOfTable(Table table)
        {
            var copy = new Table(this, table.ColumnCount, table.CellCount);
            _tables.Add(copy);
            return copy;
        }

        /// <summary>
        /// The text is held only as the last inserted string. InsertText replaces it and ignores
        /// the format argument. SelectAll sets it to an empty string, so GetSelectedText after
        /// SelectAll gives "" rather than the content.
        /// </summary>
        public string GetSelectedText() => Selection ?? string.Empty;

        public void InsertText(string text) => Selection = text;

        public void InsertText(string text, CharFormat format) => Selection = text;

        public Fragment InsertFragment() => new Fragment(Document) { Page = Page };

        public Fragment InsertFragment(FileLink fileLink) => new Fragment(fileLink) { Page = Page };

        public void Delete() => Selection = null;

        public void SelectAll() => Selection = string.Empty;

        public void InsertPageBreak()
        {
        }

        public void Deselect() => Selection = null;

        public void SetCursor(PositionProperties position)
        {
        }

        public CursorInfo GetCursorInfo() => new CursorInfo();

        public struct CursorInfo
        {
            public enum ObjectType
            {
                Document,
                Table,
                Paragraph
            }

            public ObjectType Object { get; set; }

            public CursorPosition Position { get; set; }
        }

        public struct CursorPosition
        {
            public bool IsInTable { get; set; }

            public bool InTable() => IsInTable;
        }
    }

    public class ParagraphText : RichText
    {
        private readonly List<TextRectangle> _rectangles = new List<TextRectangle> { new TextRectangle() };

        public ParagraphText(Document document) : base(document)
        {
        }

        public enum FitHeightAction
        {
            AdjustSize,
            IgnoreEmptyRectangle,
            AllowToEndOfPage,
            RemoveLine
        }

        public enum EmptyRectAction
        {
            Keep,
            RemoveIfOutOfRectangle,
            RemoveLine
        }

        public FitHeightAction HeightAction { get; set; }

        public EmptyRectAction EmptyRectangleAction { get; set; }

        public TextRectangle GetRectangle(int index) => _rectangles[index];

        public void SetRectangle(int index, TextRectangle rectangle) => _rectangles[index] = rectangle;
    }

    public class ModelPoint
    {
        public double X { get; set; }

        public double Y { get; set; }
    }

    /// <summary>
    /// A rectangle of a paragraph text, by its two corners.
    /// </summary>
    public class TextRectangle
    {
        public ModelPoint LeftPoint { get; set; } = new ModelPoint();

        public ModelPoint RightPoint { get; set; } = new ModelPoint();
    }

    /// <summary>
    /// A table of a rich text, by value as the API hands it out.
    /// </summary>
    public partial struct Table : IEquatable<Table>
    {
        private readonly RichText _text;
        private readonly int _id;
        private static int _lastId;

        internal Table(RichText text, int columnCount, int cellCount)
        {
            _text = text;
            _id = ++_lastId;
            ColumnCount = columnCount;
            CellCount = cellCount;
        }

        public int ColumnCount { get; }

        public int CellCount { get; }

        public int RowCount => ColumnCount == 0 ? 0 : CellCount / ColumnCount;

        public enum InsertProperties
        {
            None,
            HmergeLastColumnOfRow
        }

        public struct CellProperties
        {
            public bool RowWrap { get; set; }

            public double CellWidth { get; set; }
        }

        /// <summary>
        /// The cell range is ignored: this only clears the owning text's selection.
        /// </summary>
        public void SetSelection(uint firstCell, uint lastCell)
        {
            if (_text != null)
                _text.Selection = null;
        }

        public void InsertRows(uint count, uint cell, InsertProperties properties)
        {
        }

        /// <summary>
        /// Every cell reports RowWrap true and a width of 0. SetCellProperties discards what it is
        /// given, so a set value is never read back.
        /// </summary>
        public CellProperties GetCellProperties(uint cell) => new CellProperties { RowWrap = true };

        public void SetCellProperties(uint cell, CellProperties properties)
        {
        }

        /// <summary>
        /// The handle is the cell number itself, so MergeCells receives plain cell numbers.
        /// </summary>
        public nint GetCellHandle(uint cell) => (nint)cell;

        public void Clear(uint cell)
        {
        }

        public void MergeCells(nint firstCell, nint lastCell)
        {
        }

        public bool Equals(Table other) => _id == other._id;

        public override bool Equals(object obj) => obj is Table other && Equals(other);

        public override int GetHashCode() => _id;
    }

    public class CharFormat
    {
        public double FontSize { get; set; }

        public bool DefaultFontSize { get; set; } = true;

        public bool isUnderline { get; set; }
    }

    public partial class ParaFormat
    {
        public enum LineSpaceSizeMode
        {
            Auto,
            AtLeast,
            Exactly
        }

        public LineSpaceSizeMode LineSpaceMode { get; set; }

        public double LineSpace { get; set; }
    }

    /// <summary>
    /// A 2D fragment: another document inserted through a file link, with its variables' values.
    /// </summary>
    public partial class Fragment : ModelObject
    {
        public Fragment(Document document) : base(document)
        {
        }

        public Fragment(FileLink fileLink) : base(fileLink?.Document)
        {
            FileLink = fileLink;
        }

        public FileLink FileLink { get; set; }

        public string FilePath
        {
            get => FileLink?.FilePath;
            set => FileLink = new FileLink(Document, value);
        }

        public Page Page { get; set; }

        public Page FragmentDocumentPage { get; set; }

        public bool UseAssemblyStatus { get; set; }

        public bool Constant { get; set; }

        public double StartX { get; set; }

        public double StartY { get; set; }

        public Parameter Angle { get; set; }

        public double Scale { get; set; } = 1;

        public Guid Guid { get; set; }

        public List<FragmentVariableValue> VariableValues { get; } = new List<FragmentVariableValue>();

        public List<FragmentVariableValue> GetVariables() => VariableValues;

        public Document GetFragmentDocument() => FileLinkDocumentCache.GetDocument(FilePath);
    }

    public class Picture : ModelObject
    {
        public Picture(FileLink fileLink) : base(fileLink?.Document)
        {
            FileLink = fileLink;
        }

        public FileLink FileLink { get; set; }

        public string FilePath
        {
            get => FileLink?.FilePath;
            set => FileLink = new FileLink(Document, value);
        }

        public string FullFilePath => FileLink?.FullFilePath;

        public Page Page { get; set; }

        public double StartX { get; set; }

        public double StartY { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public double Angle { get; set; }
    }

    public class Dimension : ModelObject
    {
        public Dimension(Document document) : base(document)
        {
        }
    }

    public class RoughnessSymbol : ModelObject
    {
        public RoughnessSymbol(Document document) : base(document)
        {
        }
    }
}

namespace SelroLia.Model.Model2D
{
    /// <summary>
    /// A bill of materials object of a drawing.
    /// </summary>
    public class BOMObject : ModelObject
    {
        public BOMObject(Document document) : base(document)
        {
        }
    }
}
