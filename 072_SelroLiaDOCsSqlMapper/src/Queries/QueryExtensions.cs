/*
 * Reads the row-read errors that a DynamicDataTable keeps under its "Errors" tag and can copy them
 * into a new nullable string column, one exception text per failed row index.
 */
namespace SelroLia.DOCs.SqlMapper.Queries;

using System.Collections.Generic;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;

public static class QueryExtensions
{
    public static List<ReadRowError> GetReadErrors(this DynamicDataTable dataTable) => dataTable.Tags["Errors"] as List<ReadRowError>;

    public static void AddReadErrorsColumn(this DynamicDataTable dataTable, string columnName = "s_Error")
    {
        var column = new NullableStringDynamicDataColumn(columnName, dataTable.Capacity);
        dataTable.Columns.Add(column);

        // The Errors tag must hold a List<ReadRowError>. Otherwise `as` yields null and the loop
        // below throws.
        var errors = GetReadErrors(dataTable);
        foreach(var error in errors)
        {
            var str = error.CreateException().ToString();
            column.SetValue(error.RowIndex, str);
        }
    }
}
