/*
 * A keyed container of per-class group settings of the same type DataExchangeClasses keeps. The
 * loader fills the list through GetGroupSettings, and callers read that same list through the
 * GroupSettings view made in the constructor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeReferenceGroupSettings : DataExchangeKeyObject
    {
        private readonly List<DataExchangeClassGroupSettings> _groupSettings = new List<DataExchangeClassGroupSettings>();

        internal DataExchangeReferenceGroupSettings()
        {
            this.GroupSettings = _groupSettings.AsReadOnly();
        }

        public ReadOnlyCollection<DataExchangeClassGroupSettings> GroupSettings { get; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<DataExchangeClassGroupSettings> GetGroupSettings()
        {
            return _groupSettings;
        }
    }
}
