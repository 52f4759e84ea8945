/*
 * Holds the accesses and access filters of a data exchange reference, each in a private list
 * published through a read-only view created in the constructor. Internal code adds entries
 * through GetAccesses and GetAccessFilters, which hand out the backing lists themselves. The
 * public views reflect those additions, while callers outside the assembly cannot change them.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeReferenceAccesses : DataExchangeReferenceHeader
    {
        private readonly List<DataExchangeAccess> _accesses = new List<DataExchangeAccess>();
        private readonly List<DataExchangeAccessFilter> _accessFilters = new List<DataExchangeAccessFilter>();

        internal DataExchangeReferenceAccesses( DataExchangeFile file ) : base( file )
        {
            Accesses = _accesses.AsReadOnly();
            AccessFilters = _accessFilters.AsReadOnly();
        }

        public ReadOnlyCollection<DataExchangeAccess> Accesses { get; }
        public ReadOnlyCollection<DataExchangeAccessFilter> AccessFilters { get; }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        internal List<DataExchangeAccess> GetAccesses()
        {
            return _accesses;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        internal List<DataExchangeAccessFilter> GetAccessFilters()
        {
            return _accessFilters;
        }
    }
}
