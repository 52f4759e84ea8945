/*
 * Cache of ParameterValueList objects held by a connection and keyed by parameter guid.
 * GetOrCreate builds a list from a parameter's record on first request and then sets the record's
 * ListValues to null. ResetCache drops one entry so the next GetOrCreate rebuilds it. RefreshCache
 * rebuilds only the entries already cached for a group's non-system list parameters.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace SelroLia.DOCs.Model.Internal.Structure
{
    internal class ValueListStorage
    {
        public Model.Structure.ParameterValueList GetOrCreate( Model.Structure.ParameterInfo parameterInfo )
        {
            if ( _cache.TryGetValue( parameterInfo.Guid, out Model.Structure.ParameterValueList cachedValueList ) )
                return cachedValueList;

            var valueList = new Model.Structure.ParameterValueList( parameterInfo, parameterInfo.Source );

            parameterInfo.Source.ListValues = null;

            // If another thread added an entry first, TryAdd keeps that entry, yet this call still
            // returns its own list. Concurrent first callers can therefore hold different
            // instances.
            _cache.TryAdd( parameterInfo.Guid, valueList );

            return valueList;
        }

        public void ResetCache( Model.Structure.ParameterInfo parameterInfo )
        {
            _cache.TryRemove( parameterInfo.Guid, out _ );
        }

        public void RefreshCache( Model.Structure.ParameterGroup group )
        {
            // An empty cache has nothing to rebuild, so the group is not scanned.
            if ( _cache.IsEmpty )
                return;

            foreach ( Model.Structure.ParameterInfo parameterInfo in group.OneToOneParameters.Where( x => !x.IsSystem && x.Source.ListType != Data.ParameterValueListType.None ) )
            {
                if ( _cache.TryGetValue( parameterInfo.Guid, out Model.Structure.ParameterValueList previousValueList ) )
                {
                    var newValueList = new Model.Structure.ParameterValueList( parameterInfo, parameterInfo.Source );

                    // The entry is replaced only if it still holds the list read above, and the
                    // record's ListValues is cleared after the rebuild just as in GetOrCreate.
                    _cache.TryUpdate( parameterInfo.Guid, newValueList, previousValueList );

                    parameterInfo.Source.ListValues = null;
                }
            }
        }

        private readonly ConcurrentDictionary<Guid, Model.Structure.ParameterValueList> _cache = new ConcurrentDictionary<Guid, Model.Structure.ParameterValueList>();
    }
}
