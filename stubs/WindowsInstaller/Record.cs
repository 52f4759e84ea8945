// Stand-in for the Windows Installer automation interop (Interop.WindowsInstaller.dll): one row
// fetched from a view; fields are numbered from 1.
namespace WindowsInstaller
{
    public interface Record
    {
        int FieldCount { get; }
        string get_StringData(int Field);
        void set_StringData(int Field, string Value);
    }

    internal class RecordClass : Record
    {
        internal readonly string[] Values;
        internal readonly string[] SourceRow;

        public RecordClass(string[] values, string[] sourceRow)
        {
            Values = values;
            SourceRow = sourceRow;
        }

        public int FieldCount => Values.Length;

        public string get_StringData(int Field) => Values[Field - 1] ?? "";

        public void set_StringData(int Field, string Value) => Values[Field - 1] = Value;
    }
}
