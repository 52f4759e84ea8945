/*
 * Marks each row with whether a linked value exists: the column "HasLink_<group id>" is set to
 * true when the reader value at this action's index is not DBNull.
 */
using System.Data.Common;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    internal class HasLinkParameterReadAction : ReadAction
    {
        private readonly BooleanDynamicDataColumn _column;

        public HasLinkParameterReadAction(int index, ParameterGroup relationGroup, DynamicDataTable dataTable) : base(index)
        {
            _column = dataTable.AddBooleanColumn(string.Format("HasLink_{0}", relationGroup.Key.Id));
        }

        protected override bool InternalRead(DbDataReader reader, int row)
        {
            _column.SetValue(row, !reader.IsDBNull(_index));

            return true;
        }
    }
}
