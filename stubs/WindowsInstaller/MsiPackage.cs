// Stand-in for the Windows Installer package file (.msi). A real package is an OLE compound file
// that only msi.dll reads; this stand-in keeps the summary information and the tables of a package
// as XML in the .msi file, so a program can open, query, change and commit it, and a test can
// write a package and read back what was written.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace WindowsInstaller
{
    public class MsiTable
    {
        public MsiTable(string name, int keyCount, string[] columns)
        {
            Name = name;
            KeyCount = keyCount;
            Columns = columns;
        }

        public string Name { get; }
        /// <summary>The first KeyCount columns form the primary key.</summary>
        public int KeyCount { get; }
        public string[] Columns { get; }
        /// <summary>Columns holding binary streams; their values are kept base64-encoded.</summary>
        public HashSet<string> StreamColumns { get; } = new HashSet<string>(StringComparer.Ordinal);
        public List<string[]> Rows { get; } = new List<string[]>();

        public int ColumnIndex(string column)
        {
            int index = Array.IndexOf(Columns, column);
            if (index < 0)
                throw new ArgumentException("Table " + Name + " has no column " + column + ".");
            return index;
        }

        public string[] AddRow(params string[] values)
        {
            if (values.Length != Columns.Length)
                throw new ArgumentException("Table " + Name + " has " + Columns.Length + " columns.");
            var row = (string[])values.Clone();
            if (Rows.Any(x => x != row && SameKey(x, row)))
                throw new InvalidOperationException("Duplicate primary key in table " + Name + ".");
            Rows.Add(row);
            return row;
        }

        /// <summary>The first row whose column has the value, or null.</summary>
        public string[] FindRow(string column, string value)
        {
            int index = ColumnIndex(column);
            return Rows.FirstOrDefault(x => (x[index] ?? "") == (value ?? ""));
        }

        public string Value(string[] row, string column) => row[ColumnIndex(column)];

        internal bool SameKey(string[] a, string[] b)
        {
            for (int i = 0; i < KeyCount; i++)
                if ((a[i] ?? "") != (b[i] ?? ""))
                    return false;
            return true;
        }
    }

    public class MsiPackage
    {
        /// <summary>Summary information by property id (2 title, 3 subject, 9 package code ...).</summary>
        public Dictionary<int, string> Summary { get; } = new Dictionary<int, string>();
        public List<MsiTable> Tables { get; } = new List<MsiTable>();

        public MsiTable AddTable(string name, int keyCount, params string[] columns)
        {
            var table = new MsiTable(name, keyCount, columns);
            Tables.Add(table);
            return table;
        }

        /// <summary>The table of that name, or null.</summary>
        public MsiTable GetTable(string name) => Tables.FirstOrDefault(x => x.Name == name);

        public static MsiPackage Load(string path)
        {
            var root = XDocument.Load(path).Root;
            if (root == null || root.Name != "MsiPackage")
                throw new FormatException(path + " is not an installer package.");
            var package = new MsiPackage();
            foreach (var item in root.Elements("SummaryInformation").Elements("Property"))
                package.Summary[(int)item.Attribute("Id")] = item.Value;
            foreach (var element in root.Elements("Table"))
            {
                var table = package.AddTable((string)element.Attribute("Name"), (int)element.Attribute("KeyCount"),
                    element.Elements("Column").Select(x => x.Value).ToArray());
                foreach (var column in element.Elements("Column").Where(x => (bool?)x.Attribute("Stream") == true))
                    table.StreamColumns.Add(column.Value);
                foreach (var row in element.Elements("Row"))
                    table.Rows.Add(row.Elements("Field").Select(x => x.Attribute("Null") != null ? null : x.Value).ToArray());
            }
            return package;
        }

        public void Save(string path)
        {
            var root = new XElement("MsiPackage",
                new XElement("SummaryInformation", Summary.OrderBy(x => x.Key).Select(x => new XElement("Property", new XAttribute("Id", x.Key), x.Value))),
                Tables.Select(t => new XElement("Table", new XAttribute("Name", t.Name), new XAttribute("KeyCount", t.KeyCount),
                    t.Columns.Select(c => t.StreamColumns.Contains(c) ? new XElement("Column", new XAttribute("Stream", true), c) : new XElement("Column", c)),
                    t.Rows.Select(r => new XElement("Row", r.Select(f => f == null ? new XElement("Field", new XAttribute("Null", true)) : new XElement("Field", f)))))));
            new XDocument(root).Save(path);
        }
    }
}
