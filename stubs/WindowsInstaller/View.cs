// Stand-in for the Windows Installer automation interop (Interop.WindowsInstaller.dll): a query on
// a package. It runs the part of the installer's SQL that programs use on package tables:
//   SELECT * | `col`, ... FROM `table` [WHERE `col` = 'value' [AND ...]]
//   UPDATE `table` SET `col` = 'value', ... [WHERE ...]
//   INSERT INTO `table` (`col`, ...) VALUES ('value', ...)
// Fetched records can be written back with Modify (update, or replace when key fields change).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace WindowsInstaller
{
    public enum MsiViewModify
    {
        msiViewModifyUpdate = 2,
        msiViewModifyReplace = 4,
    }

    public interface View
    {
        void Execute(Record Params = null);
        Record Fetch();
        void Modify(MsiViewModify Mode, Record Record);
        void Close();
    }

    internal class ViewClass : View
    {
        readonly DatabaseClass _db;
        readonly string _sql;
        MsiTable _table;
        int[] _columns;
        List<RecordClass> _result = new List<RecordClass>();
        int _position;

        public ViewClass(DatabaseClass db, string sql)
        {
            _db = db;
            _sql = sql;
        }

        public void Execute(Record Params = null)
        {
            var tokens = Tokenize(_sql);
            int pos = 0;
            string verb = Word(tokens, ref pos).ToUpperInvariant();
            _result = new List<RecordClass>();
            _position = 0;
            switch (verb)
            {
                case "SELECT":
                    {
                        var names = new List<string>();
                        do names.Add(Word(tokens, ref pos)); while (Skip(tokens, ref pos, ","));
                        Expect(tokens, ref pos, "FROM");
                        _table = Table(Word(tokens, ref pos));
                        _columns = names.Count == 1 && names[0] == "*"
                            ? Enumerable.Range(0, _table.Columns.Length).ToArray()
                            : names.Select(_table.ColumnIndex).ToArray();
                        foreach (var row in Where(tokens, ref pos))
                            _result.Add(new RecordClass(_columns.Select(i => row[i]).ToArray(), row));
                        break;
                    }
                case "UPDATE":
                    {
                        CheckWritable();
                        _table = Table(Word(tokens, ref pos));
                        Expect(tokens, ref pos, "SET");
                        var sets = new List<KeyValuePair<int, string>>();
                        do
                        {
                            int column = _table.ColumnIndex(Word(tokens, ref pos));
                            if (column < _table.KeyCount)
                                throw new InvalidOperationException("UPDATE cannot change the primary key of " + _table.Name + ".");
                            Expect(tokens, ref pos, "=");
                            sets.Add(new KeyValuePair<int, string>(column, Literal(tokens, ref pos)));
                        } while (Skip(tokens, ref pos, ","));
                        foreach (var row in Where(tokens, ref pos).ToList())
                            foreach (var set in sets)
                                row[set.Key] = set.Value;
                        break;
                    }
                case "INSERT":
                    {
                        CheckWritable();
                        Expect(tokens, ref pos, "INTO");
                        _table = Table(Word(tokens, ref pos));
                        Expect(tokens, ref pos, "(");
                        var names = new List<string>();
                        do names.Add(Word(tokens, ref pos)); while (Skip(tokens, ref pos, ","));
                        Expect(tokens, ref pos, ")");
                        Expect(tokens, ref pos, "VALUES");
                        Expect(tokens, ref pos, "(");
                        var values = new List<string>();
                        do values.Add(Literal(tokens, ref pos)); while (Skip(tokens, ref pos, ","));
                        Expect(tokens, ref pos, ")");
                        var row = new string[_table.Columns.Length];
                        for (int i = 0; i < names.Count; i++)
                            row[_table.ColumnIndex(names[i])] = values[i];
                        _table.AddRow(row);
                        break;
                    }
                default:
                    throw new NotSupportedException("Unsupported query: " + _sql);
            }
            if (pos != tokens.Count)
                throw new FormatException("Bad query syntax: " + _sql);
        }

        public Record Fetch() => _position < _result.Count ? _result[_position++] : null;

        public void Modify(MsiViewModify Mode, Record Record)
        {
            CheckWritable();
            var record = (RecordClass)Record;
            var row = (string[])record.SourceRow.Clone();
            for (int i = 0; i < _columns.Length; i++)
                row[_columns[i]] = record.Values[i];
            bool keyChanged = !_table.SameKey(row, record.SourceRow);
            if (keyChanged && Mode != MsiViewModify.msiViewModifyReplace)
                throw new InvalidOperationException("An update cannot change the primary key of " + _table.Name + ".");
            if (keyChanged && _table.Rows.Any(x => x != record.SourceRow && _table.SameKey(x, row)))
                throw new InvalidOperationException("Duplicate primary key in table " + _table.Name + ".");
            Array.Copy(row, record.SourceRow, row.Length);
        }

        public void Close()
        {
            _result = new List<RecordClass>();
        }

        void CheckWritable()
        {
            if (_db.ReadOnly)
                throw new InvalidOperationException("The package is open read-only.");
        }

        MsiTable Table(string name) => _db.Package.GetTable(name) ?? throw new InvalidOperationException("The package has no table " + name + ".");

        IEnumerable<string[]> Where(List<string> tokens, ref int pos)
        {
            var conditions = new List<KeyValuePair<int, string>>();
            if (Skip(tokens, ref pos, "WHERE"))
            {
                do
                {
                    int column = _table.ColumnIndex(Word(tokens, ref pos));
                    Expect(tokens, ref pos, "=");
                    conditions.Add(new KeyValuePair<int, string>(column, Literal(tokens, ref pos)));
                } while (Skip(tokens, ref pos, "AND"));
            }
            return _table.Rows.Where(row => conditions.All(c => (row[c.Key] ?? "") == c.Value));
        }

        static List<string> Tokenize(string sql)
        {
            var tokens = new List<string>();
            int i = 0;
            while (i < sql.Length)
            {
                char c = sql[i];
                if (char.IsWhiteSpace(c)) { i++; continue; }
                if (c == '`' || c == '\'')
                {
                    int end = sql.IndexOf(c, i + 1);
                    if (end < 0) throw new FormatException("Bad query syntax: " + sql);
                    tokens.Add(sql.Substring(i, end - i + 1));
                    i = end + 1;
                    continue;
                }
                if ("(),=*".IndexOf(c) >= 0) { tokens.Add(c.ToString()); i++; continue; }
                var word = new StringBuilder();
                while (i < sql.Length && !char.IsWhiteSpace(sql[i]) && "(),=*`'".IndexOf(sql[i]) < 0)
                    word.Append(sql[i++]);
                tokens.Add(word.ToString());
            }
            return tokens;
        }

        static string Word(List<string> tokens, ref int pos)
        {
            if (pos >= tokens.Count) throw new FormatException("Bad query syntax.");
            var token = tokens[pos++];
            return token.StartsWith("`") ? token.Substring(1, token.Length - 2) : token;
        }

        static string Literal(List<string> tokens, ref int pos)
        {
            if (pos >= tokens.Count) throw new FormatException("Bad query syntax.");
            var token = tokens[pos++];
            if (token.StartsWith("'")) return token.Substring(1, token.Length - 2);
            if (token.Equals("NULL", StringComparison.OrdinalIgnoreCase)) return null;
            return token;
        }

        static bool Skip(List<string> tokens, ref int pos, string token)
        {
            if (pos < tokens.Count && string.Equals(tokens[pos], token, StringComparison.OrdinalIgnoreCase))
            {
                pos++;
                return true;
            }
            return false;
        }

        static void Expect(List<string> tokens, ref int pos, string token)
        {
            if (!Skip(tokens, ref pos, token))
                throw new FormatException("Bad query syntax, " + token + " expected.");
        }
    }
}
