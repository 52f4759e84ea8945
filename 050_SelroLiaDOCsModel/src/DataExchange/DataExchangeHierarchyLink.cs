/*
 * Desktop object describing a link by parent and child ids, with parameters and link maps
 * inherited from DataExchangeDesktopObject. Its structure type ids are added through
 * GetStructureTypes and read through the live StructureTypes view.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeHierarchyLink : DataExchangeDesktopObject
    {
        private readonly List<int> _structureTypes = new List<int>();

        internal DataExchangeHierarchyLink()
        {
            StructureTypes = _structureTypes.AsReadOnly();
        }

        public int ParentId { get; internal set; }

        public int ChildId { get; internal set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<int> StructureTypes { get; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<int> GetStructureTypes() => _structureTypes;
    }
}
