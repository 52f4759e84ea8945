using System.Data.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers
{
    internal class EntityHierarchyReadActionGroup : HierarchyBaseReadActionGroup
    {
        #region Поля

        private readonly Int32DynamicDataColumn _pkColumn;

        #endregion

        public EntityHierarchyReadActionGroup(int index, DynamicDataTable dataTable)
            : base(index, dataTable)
        {
            // The id column is added to the shared table, so each group built on the same table
            // adds its own column: the hierarchy row's id, its link's, under the client's number of
            // it (-29).
            _pkColumn = dataTable.AddInt32Column(RootReadAction.GetSystemFieldName(Common.SystemFields.s_HierarchyLinkID));
        }

        public EntityHierarchyReadActionGroup(int index, DynamicDataTable dataTable, ParameterGroup hierarchyGroup, SelectQueryBuilder query)
            : this(index, dataTable)
        {
            // Selects the hierarchy group's id so the reader can read it at this group's index.
            query.AddField(hierarchyGroup, Common.SystemFields.Id);
        }

        /// <summary>
        /// A null id at this column adds no row and counts as success. Otherwise the id is stored
        /// in a new table row, and the base read gets that row index in place of the incoming one.
        /// </summary>
        protected override bool InternalRead(DbDataReader reader, int row)
        {
            if (!reader.IsDBNull(_index))
            {
                var pkRow = Table.AddRow();
                var pk = reader.GetInt32(_index);
                _pkColumn.SetValue(pkRow, pk);
                if (!base.InternalRead(reader, pkRow)) return false;
            }
            return true;
        }
    }
}
