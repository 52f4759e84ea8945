/*
 * Holds one reference description read from a data exchange file: catalog folders, parameter
 * groups and four id-to-Guid key tables. Each is kept in a private mutable collection and
 * published through a read-only view made once in the constructor. Internal code fills the
 * collections through the Get... accessors, and because the public views wrap the same instances,
 * what it adds shows through them. The GetParameter and GetParameterGroup overloads translate
 * between integer ids and Guids in both directions. They use lookup maps built lazily from the key
 * tables plus the ids and Guids carried by the parameter groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.DataExchange
{
    public sealed class DataExchangeReference : DataExchangeReferenceHeader
    {
        private readonly List<string> _catalogFolders = new List<string>();
        private readonly List<DataExchangeParameterGroup> _parameterGroups = new List<DataExchangeParameterGroup>();
        /// <summary>
        /// Key tables map integer ids to Guids; the parameter group and parameter tables feed the
        /// lazy lookup maps below, while the signature type and stage tables are only exposed in
        /// this class.
        /// </summary>
        private readonly Dictionary<int, Guid> _parameterGroupKeys = new Dictionary<int, Guid>();
        private readonly Dictionary<int, Guid> _parameterKeys = new Dictionary<int, Guid>();
        private readonly Dictionary<int, Guid> _signatureTypeKeys = new Dictionary<int, Guid>();
        private readonly Dictionary<int, Guid> _stageKeys = new Dictionary<int, Guid>();

        /// <summary>
        /// The views are created here once and never replaced, so a caller holding a view keeps
        /// seeing later changes to the backing collection.
        /// </summary>
        internal DataExchangeReference( DataExchangeFile file ) : base( file )
        {
            CatalogFolders = _catalogFolders.AsReadOnly();
            ParameterGroups = _parameterGroups.AsReadOnly();
            ParameterGroupKeys = new ReadOnlyDictionary<int, Guid>( _parameterGroupKeys );
            ParameterKeys = new ReadOnlyDictionary<int, Guid>( _parameterKeys );
            SignatureTypeKeys = new ReadOnlyDictionary<int, Guid>( _signatureTypeKeys );
            StageKeys = new ReadOnlyDictionary<int, Guid>( _stageKeys );
        }

        public ReadOnlyCollection<string> CatalogFolders { get; }
        public ReadOnlyCollection<DataExchangeParameterGroup> ParameterGroups { get; }
        public ReadOnlyDictionary<int, Guid> ParameterGroupKeys { get; }
        public ReadOnlyDictionary<int, Guid> ParameterKeys { get; }
        public ReadOnlyDictionary<int, Guid> SignatureTypeKeys { get; }
        public ReadOnlyDictionary<int, Guid> StageKeys { get; }

        /// <summary>
        /// Built on the first lookup and then cached for the life of the object; nothing rebuilds
        /// them, so the key tables and groups must be complete before the first lookup or later
        /// additions are not found.
        /// </summary>
        private Dictionary<int, Guid> _parametersIdMap;
        private Dictionary<Guid, int> _parametersGuidMap;

        public Guid GetParameter( int parameterId )
        {
            // An unknown id gives Guid.Empty rather than an exception.
            if ( ( _parametersIdMap ?? ( _parametersIdMap = CreateParametersIdMap() ) ).TryGetValue( parameterId,
                out var guid ) ) return guid;
            return default;
        }

        public int GetParameter( Guid parameterGuid )
        {
            // An unknown Guid gives 0, so a result of 0 cannot be told apart from a missing entry.
            if ( ( _parametersGuidMap ?? ( _parametersGuidMap = CreateParametersGuidMap() ) ).TryGetValue( parameterGuid,
                out var id ) ) return id;
            return 0;
        }

        private Dictionary<int, Guid> CreateParametersIdMap()
        {
            // Capacity is the table size plus every parameter of every group; ids that appear in
            // both only leave the map larger than needed.
            var count = _parameterKeys.Count;
            if ( ParameterGroups.Count > 0 )
                count += _parameterGroups.Sum( g => g.GetParameters().Count );

            var map = new Dictionary<int, Guid>( count );

            // Add cannot collide here because the source is itself keyed by id.
            foreach ( var pair in _parameterKeys )
                map.Add( pair.Key, pair.Value );

            // Group parameters are written with the indexer after the key table, so they win on
            // the same id: a table entry 5 → A and a group parameter with Id 5 and Guid B leave 5
            // → B.
            foreach ( var pg in _parameterGroups )
                foreach ( var p in pg.GetParameters() )
                    map[p.Id] = p.Guid;

            return map;
        }

        private Dictionary<Guid, int> CreateParametersGuidMap()
        {
            var count = _parameterKeys.Count;
            if ( _parameterGroups.Count > 0 )
                count += _parameterGroups.Sum( g => g.GetParameters().Count );

            var map = new Dictionary<Guid, int>( count );

            // Inverting with the indexer means that when several ids share one Guid, the id
            // enumerated last is kept, and group parameters again override table entries.
            foreach ( var pair in _parameterKeys )
                map[pair.Value] = pair.Key;

            foreach ( var pg in _parameterGroups )
                foreach ( var p in pg.GetParameters() )
                    map[p.Guid] = p.Id;

            return map;
        }

        private Dictionary<int, Guid> _parameterGroupsIdMap;
        private Dictionary<Guid, int> _parameterGroupsGuidMap;

        /// <summary>
        /// Same lazy scheme as GetParameter, over group ids: an unknown id gives Guid.Empty and an
        /// unknown Guid gives 0.
        /// </summary>
        public Guid GetParameterGroup( int parameterGroupId )
        {
            if ( ( _parameterGroupsIdMap ?? ( _parameterGroupsIdMap = CreateParameterGroupsIdMap() ) ).TryGetValue(
                parameterGroupId, out var guid ) ) return guid;
            return default;
        }

        public int GetParameterGroup( Guid parameterGroupGuid )
        {
            if ( ( _parameterGroupsGuidMap ?? ( _parameterGroupsGuidMap = CreateParameterGroupsGuidMap() ) )
                .TryGetValue( parameterGroupGuid, out var id ) ) return id;
            return 0;
        }

        private Dictionary<int, Guid> CreateParameterGroupsIdMap()
        {
            var map = new Dictionary<int, Guid>( _parameterGroupKeys.Count + ParameterGroups.Count );

            foreach ( var pair in _parameterGroupKeys )
                map.Add( pair.Key, pair.Value );

            // Group entries overwrite table entries with the same id, as for parameters.
            foreach ( var pg in _parameterGroups )
                map[pg.Id] = pg.Guid;

            return map;
        }

        private Dictionary<Guid, int> CreateParameterGroupsGuidMap()
        {
            var map = new Dictionary<Guid, int>( _parameterGroupKeys.Count + _parameterGroups.Count );

            foreach ( var pair in _parameterGroupKeys )
                map[pair.Value] = pair.Key;

            foreach ( var pg in _parameterGroups )
                map[pg.Guid] = pg.Id;

            return map;
        }

        /// <summary>
        /// Returns the backing list itself rather than a copy, so internal code can fill it; the
        /// other Get... accessors below do the same for their collections.
        /// </summary>
        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        internal List<string> GetCatalogFolders()
        {
            return _catalogFolders;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        internal List<DataExchangeParameterGroup> GetParameterGroups()
        {
            return _parameterGroups;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        internal Dictionary<int, Guid> GetParameterGroupKeys()
        {
            return _parameterGroupKeys;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        internal Dictionary<int, Guid> GetParameterKeys()
        {
            return _parameterKeys;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        internal Dictionary<int, Guid> GetSignatureTypeKeys()
        {
            return _signatureTypeKeys;
        }

        [MethodImpl( MethodImplOptions.AggressiveInlining )]
        internal Dictionary<int, Guid> GetStageKeys()
        {
            return _stageKeys;
        }
    }
}
