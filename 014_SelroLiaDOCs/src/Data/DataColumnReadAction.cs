/*
 * Reads one field of the reader's current record into a row of a DynamicDataTable column. The
 * subclass adds its typed column to the table by name when it is constructed. Each Read call then
 * copies the value at the stored reader ordinal into the given row.
 */
using System;
using System.Data.Common;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Data
{
    public abstract class DataColumnReadAction
    {
        protected readonly Int32 _index;

        protected DataColumnReadAction(Int32 index)
        {
            _index = index;
        }

        public abstract void Read(DbDataReader reader, Int32 row);
    }

    #region Подклассы

    #region Простые

    internal sealed class DataColumnReadActionBool : DataColumnReadAction
    {
        private readonly BooleanDynamicDataColumn _column;

        public DataColumnReadActionBool(DynamicDataTable dataTable, Int32 index, String name)
            : base(index)
        {
            _column = dataTable.AddBooleanColumn(name);
        }

        public override void Read(DbDataReader reader, Int32 row)
        {
            // The caller positions the reader on a record and passes the table row index that
            // record belongs to.
            _column.SetValue(row, reader.GetBoolean(_index));
        }

        public override String ToString()
        {
            return $"{_index} {_column.Name} {_column.DataType.GetDisplayName()}";
        }
    }

    #endregion

    #endregion
}
