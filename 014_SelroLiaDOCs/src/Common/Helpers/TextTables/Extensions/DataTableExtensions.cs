using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.Common.Helpers.TextTables.Extensions
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// A table of the rows whose header lists every key the rows use, in the order the keys
        /// first appear.
        /// </summary>
        public static DataTable ToDataTable(this IEnumerable<DataRow> rows)
        {
            var rowsArray = rows.ToArray();
            var header = rowsArray.SelectMany(x => x.Values.Keys).Distinct().ToArray();
            return new DataTable(header, rowsArray);
        }
    }
}
