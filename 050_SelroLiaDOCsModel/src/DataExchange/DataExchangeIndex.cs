/*
 * Named index belonging to a group, with a UniqueKey flag and a list of DataExchangeIndexParameter
 * entries. Entries are appended through GetParameters and read back in insertion order through the
 * Parameters view.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeIndex : DataExchangeNameObject
    {
        private readonly List<DataExchangeIndexParameter> _parameters = new List<DataExchangeIndexParameter>();

        internal DataExchangeIndex()
        {
            Parameters = _parameters.AsReadOnly();
        }

        public int GroupId { get; internal set; }

        public bool UniqueKey { get; internal set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<DataExchangeIndexParameter> Parameters { get; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeIndexParameter> GetParameters() => _parameters;
    }
}
