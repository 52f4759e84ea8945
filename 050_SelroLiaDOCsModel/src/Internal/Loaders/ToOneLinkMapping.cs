/*
 * Reads the linked object id and, optionally, a version for a given row from frozen Int32 columns;
 * the id column is fixed at construction while the version column is attached later through
 * SetVersionColumn.
 */
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    /// <summary>
    /// Сопоставляет данные ccылки № 1 к 1 с микроформатом Link
    /// </summary>
    internal sealed class ToOneLinkMapping
    {
        public ToOneLinkMapping(Int32DynamicDataColumn objectIdColumn)
        {
            _objectIdColumn = objectIdColumn.ToFrozen();
        }

        public void SetVersionColumn(Int32DynamicDataColumn versionColumn)
        {
            _versionColumn = versionColumn.ToFrozen();
        }

        private readonly FrozenDynamicDataColumn<int> _objectIdColumn;
        private FrozenDynamicDataColumn<int> _versionColumn;

        public int GetObjectId(int row) => _objectIdColumn.GetValue(ref row);

        /// <summary>
        /// Yields 0 until SetVersionColumn has been called.
        /// </summary>
        public int GetVersion(int row) => _versionColumn?.GetValue(ref row) ?? 0;
    }
}
