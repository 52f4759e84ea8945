// Stand-in for the Windows Installer automation interop (Interop.WindowsInstaller.dll): a package
// opened by Installer.OpenDatabase. Changes stay in memory until Commit writes the file; a package
// opened read-only refuses changes.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace WindowsInstaller
{
    internal class DatabaseClass : Database
    {
        readonly string _path;
        internal readonly MsiPackage Package;
        internal readonly bool ReadOnly;

        public DatabaseClass(string path, MsiPackage package, bool readOnly)
        {
            _path = path;
            Package = package;
            ReadOnly = readOnly;
        }

        public SummaryInfo this[int UpdateCount = 0] => new SummaryInfoClass(Package, ReadOnly ? 0 : UpdateCount);

        public View OpenView(string Sql) => new ViewClass(this, Sql);

        public void Commit()
        {
            if (!ReadOnly)
                Package.Save(_path);
        }

        /// <summary>
        /// Writes the table as an .idt text file; binary streams go to a subfolder named after the
        /// table, one "&lt;key&gt;.ibd" file a row, as msiexec's export does.
        /// </summary>
        public void Export(string Table, string Folder, string File)
        {
            var table = Package.GetTable(Table) ?? throw new InvalidOperationException("The package has no table " + Table + ".");
            var text = new StringBuilder();
            text.Append(string.Join("\t", table.Columns)).Append("\r\n");
            text.Append(string.Join("\t", table.Columns.Select(c => table.StreamColumns.Contains(c) ? "v0" : "l0"))).Append("\r\n");
            text.Append(string.Join("\t", new[] { table.Name }.Concat(table.Columns.Take(table.KeyCount)))).Append("\r\n");
            foreach (var row in table.Rows)
            {
                var fields = new string[row.Length];
                for (int i = 0; i < row.Length; i++)
                {
                    if (table.StreamColumns.Contains(table.Columns[i]) && row[i] != null)
                    {
                        var name = string.Join(".", row.Take(table.KeyCount)) + ".ibd";
                        var streamFolder = Path.Combine(Folder, table.Name);
                        Directory.CreateDirectory(streamFolder);
                        System.IO.File.WriteAllBytes(Path.Combine(streamFolder, name), Convert.FromBase64String(row[i]));
                        fields[i] = name;
                    }
                    else
                        fields[i] = row[i] ?? "";
                }
                text.Append(string.Join("\t", fields)).Append("\r\n");
            }
            System.IO.File.WriteAllText(Path.Combine(Folder, File), text.ToString());
        }
    }
}
