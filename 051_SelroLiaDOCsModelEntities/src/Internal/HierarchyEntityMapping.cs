/*
 * Wraps a hierarchy data table so that parent and child object ids can be read per row or
 * collected in bulk, with one mapping cached per table.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Structure;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Entities.Internal
{
    internal sealed class HierarchyEntityMapping : BaseEntityMapping
    {
        private readonly FrozenDynamicDataColumn<int> _parentIdColumn;
        private readonly FrozenDynamicDataColumn<int> _childIdColumn;

        /// <summary>
        /// Passes -29 to the base and takes the -15 and -2 parameter columns as the parent and
        /// child id columns. Both must be frozen int columns, or the cast throws.
        /// </summary>
        private HierarchyEntityMapping(EntitySet entitySet, ParameterGroup parameterGroup, DynamicDataTable dataTable)
            : base(entitySet, parameterGroup, dataTable, -29)
        {
            _parentIdColumn = (FrozenDynamicDataColumn<int>)_parameters[-15];
            _childIdColumn = (FrozenDynamicDataColumn<int>)_parameters[-2];
        }

        /// <summary>
        /// Returns the mapping stored in the table's Tags under this class name. When the tag is
        /// missing or holds another type, it creates a new mapping and stores it, so repeated calls
        /// for one table share an instance.
        /// </summary>
        public static HierarchyEntityMapping Get(EntitySet entitySet, ParameterGroup parameterGroup, DynamicDataTable dataTable)
        {
            if (!dataTable.Tags.TryGetValue(nameof(HierarchyEntityMapping), out object obj) || !(obj is HierarchyEntityMapping mapTable))
                dataTable.Tags[nameof(HierarchyEntityMapping)] = mapTable = new HierarchyEntityMapping(entitySet, parameterGroup, dataTable);

            return mapTable;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetParentId(int row) => _parentIdColumn.GetValue(ref row);

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetChildId(int row) => _childIdColumn.GetValue(ref row);

        /// <summary>
        /// Adds the parent ids of all rows, up to the table's row count, to the set; duplicates
        /// collapse in the HashSet.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void AppendParentIds(HashSet<int> collection)
        {
            _parentIdColumn.AppendValues(collection, _dataTable.RowCount);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void AppendChildIds(HashSet<int> collection)
        {
            _childIdColumn.AppendValues(collection, _dataTable.RowCount);
        }

        public override string ToString()
        {
            return $"{ParameterGroup.MainGroup.Name} HierarchyParameters:{_parameters.Count} Count:{_dataTable.RowCount}";
        }
    }
}
