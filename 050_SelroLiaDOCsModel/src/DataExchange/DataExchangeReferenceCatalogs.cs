/*
 * Holds the catalogs of a data exchange reference in a private list; internal code fills it
 * through GetCatalogs, and the public Catalogs property is a read-only view over that same list,
 * so additions show through it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeReferenceCatalogs : DataExchangeExternalObjects
    {
        private readonly List<DataExchangeCatalog> _catalogs = new List<DataExchangeCatalog>();

        internal DataExchangeReferenceCatalogs( DataExchangeFile file ) : base( file )
        {
            Catalogs = _catalogs.AsReadOnly();
        }

        public ReadOnlyCollection<DataExchangeCatalog> Catalogs { get; }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        internal List<DataExchangeCatalog> GetCatalogs()
        {
            return _catalogs;
        }
    }
}
