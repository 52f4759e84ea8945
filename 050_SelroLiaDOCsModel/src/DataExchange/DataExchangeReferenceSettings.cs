/*
 * Holds the settings entries of a data exchange reference in a private list; internal code fills
 * it through GetSettings, and the public Settings property is a read-only view over that same
 * list.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeReferenceSettings : DataExchangeExternalObjects
    {
        private readonly List<DataExchangeSettings> _settings = new List<DataExchangeSettings>();

        internal DataExchangeReferenceSettings( DataExchangeFile file ) : base( file )
        {
            Settings = _settings.AsReadOnly();
        }

        public ReadOnlyCollection<DataExchangeSettings> Settings { get; }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        internal List<DataExchangeSettings> GetSettings()
        {
            return _settings;
        }
    }
}
