/*
 * Read-only holder that ties a group row and its output context to an optional data record; Record
 * stays null when no record is passed.
 */
using System.Data;

namespace SelroLia.Reporting.CAD.Output
{
    /// <summary> Группа записей с использованием одного шаблона. </summary>
    public class OutputRowInfo
    {
        public OutputRowInfo(DataRow groupRow, OutputContext context, DataRow dataRecord = null)
        {
            Record = dataRecord;
            GroupRow = groupRow;
            Context = context;
        }

        public DataRow GroupRow { get; private set; }

        public OutputContext Context { get; private set; }

        public DataRow Record { get; private set; }
    }
}
