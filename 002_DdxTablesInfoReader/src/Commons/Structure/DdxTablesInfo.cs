/*
 * Holds per-database schema lookup data in a form that can be written to XML or data contracts,
 * plus in-memory dictionaries that are left out of serialization. DdxTablesInfo keeps name lists
 * for parameter groups, sequences, indexes and foreign keys. It pairs the sequence, index and
 * foreign key lists with dictionaries keyed through GetItemKey, so names can be found without
 * scanning. DdxTablesInfoCache owns a list of DdxTablesInfo entries, normally one per database
 * through GetOrAddDatabaseTablesInfo, and answers most lookups by asking each entry in list order
 * and taking the first hit. Its constructor prepares system and link system field descriptions,
 * keyed by upper-case name, for GetIfSystemField.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;

using DdxTablesInfoReader.Commons.Extensions;

namespace DdxTablesInfoReader.Commons.Structure
{
    #region Data transfer objects

    /// <summary>
    /// Both serializers skip the cache dictionaries, so a deserialized instance carries only Name
    /// and the lists. The Get methods see only what has been cached since then.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DdxTablesInfo
    {
        #region Properties

        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("name")]
        public virtual string Name { get; set; }

        /// <summary>
        /// Always derived from ParameterGroups, and 0 when that list is null. The empty setter
        /// gives serializers that need a writable property something to call, and any value read
        /// back is discarded.
        /// </summary>
        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute("groups")]
        public virtual int ParameterGroupsCount
        {
            get { return ParameterGroups?.Count ?? 0; }
            set { }
        }

        #endregion

        #region Collections

        [DataMember(Order = 3, EmitDefaultValue = false)]
        [XmlArray("ParameterGroups")]
        [XmlArrayItem("ParameterGroup")]
        public virtual List<SimpleParameterGroup> ParameterGroups { get; set; } = new List<SimpleParameterGroup>( 256 );

        /// <summary>
        /// These lists keep names as they were added, duplicates included. The Add methods also
        /// fill the matching cache, while the Cache methods fill only the dictionary.
        /// </summary>
        [DataMember(Order = 4, EmitDefaultValue = false)]
        [XmlArray("Sequences")]
        [XmlArrayItem("Sequence")]
        public virtual List<string> Sequences { get; set; } = new List<string>( 1024 );

        [DataMember(Order = 5, EmitDefaultValue = false)]
        [XmlArray("Indexes")]
        [XmlArrayItem("Index")]
        public virtual List<string> Indexes { get; set; } = new List<string>( 8129 );

        [DataMember(Order = 6, EmitDefaultValue = false)]
        [XmlArray("ForeignKeys")]
        [XmlArrayItem("ForeignKey")]
        public virtual List<string> ForeignKeys { get; set; } = new List<string>( 1024 );

        #endregion

        #region Caches

        [IgnoreDataMember]
        [XmlIgnore]
        public Dictionary<Guid, SimpleParameterGroup> ParameterGroupsCache { get; set; } = new Dictionary<Guid, SimpleParameterGroup>( 256 );

        /// <summary>
        /// GetTableName looks this up by GetItemKey(tableName), so entries must be stored under
        /// that same key to be found.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public Dictionary<string, SimpleParameterGroup> TablesParameterGroupCache { get; set; } = new Dictionary<string, SimpleParameterGroup>( 256 );

        [IgnoreDataMember]
        [XmlIgnore]
        public Dictionary<Guid, List<ReferenceDataObject>> ReferenceDataObjects { get; set; } = new Dictionary<Guid, List<ReferenceDataObject>>( 256 );

        [IgnoreDataMember]
        [XmlIgnore]
        public virtual Dictionary<string, string> SequencesCache { get; set; } = new Dictionary<string, string>( 1024 );

        [IgnoreDataMember]
        [XmlIgnore]
        public Dictionary<string, string> IndexesCache { get; set; } = new Dictionary<string, string>( 1024 * 8 );

        [IgnoreDataMember]
        [XmlIgnore]
        public Dictionary<string, string> ForeignKeysCache { get; set; } = new Dictionary<string, string>( 1024 );

        #endregion

        #region Methods

        /// <summary>
        /// Every Get and Cache method goes through this key rule. Null or empty names throw
        /// ArgumentNullException, and other names pass through GetTableNameKey, so a stored name is
        /// found only by names that map to the same key.
        /// </summary>
        private static string GetItemKey( string itemName )
        {
            if( string.IsNullOrEmpty( itemName ) )
                throw new ArgumentNullException( nameof( itemName ) );

            return itemName.GetTableNameKey();
        }

        /// <summary>
        /// Returns the TableName of the parameter group cached under the key, or null when none is
        /// cached. It does not search the ParameterGroups list.
        /// </summary>
        public string GetTableName( string tableName )
        {
            var key = GetItemKey( tableName );

            var tablesCache = TablesParameterGroupCache;
            
            if( !tablesCache.TryGetValue( key, out var table ) )
                return null;

            return table.TableName;
        }

        /// <summary>
        /// Returns the name exactly as it was cached, not the key, or null when nothing is cached
        /// under that key. GetIndexName and GetForeignKeyName follow the same pattern over their
        /// own dictionaries.
        /// </summary>
        public string GetSequenceName( string sequenceName )
        {
            sequenceName = GetItemKey( sequenceName );

            var sequencesCache = SequencesCache;

            if( !sequencesCache.TryGetValue( sequenceName, out var sequence ) )
                return null;

            return sequence;
        }

        /// <summary>
        /// Caching runs first, so a null or empty name throws before anything is appended. Adding
        /// the same name twice appends two list entries but leaves one cache entry.
        /// </summary>
        public void AddSequenceName( string sequenceName )
        {
            CacheSequenceName( sequenceName );

            Sequences.Add( sequenceName );
        }

        /// <summary>
        /// Overwrites any earlier entry with the same key, so the last spelling cached is the one
        /// Get returns. The Sequences list is not touched.
        /// </summary>
        public void CacheSequenceName( string sequenceName )
        {
            var key = GetItemKey( sequenceName );

            SequencesCache[ key ] = sequenceName;
        }

        public string GetIndexName( string indexName )
        {
            indexName = GetItemKey( indexName );

            var indexesCache = IndexesCache;

            if( !indexesCache.TryGetValue( indexName, out var index ) )
                return null;

            return index;
        }

        public void AddIndexName( string indexName )
        {
            CacheIndexName( indexName );

            Indexes.Add( indexName );
        }

        public void CacheIndexName( string indexName )
        {
            var key = GetItemKey( indexName );

            IndexesCache[ key ] = indexName;
        }

        public string GetForeignKeyName( string foreignKeyName )
        {
            foreignKeyName = GetItemKey( foreignKeyName );

            var foreignKeysCache = ForeignKeysCache;

            if( !foreignKeysCache.TryGetValue( foreignKeyName, out var foreignKey ) )
                return null;

            return foreignKey;
        }

        public void AddForeignKeyName( string foreignKeyName )
        {
            CacheForeignKeyName( foreignKeyName );

            ForeignKeys.Add( foreignKeyName );
        }

        public void CacheForeignKeyName( string foreignKeyName )
        {
            var key = GetItemKey( foreignKeyName );

            ForeignKeysCache[ key ] = foreignKeyName;
        }

        #endregion
    }

    /// <summary>
    /// The top-level container. Only Name and Tables are serialized, and SystemFields and
    /// LinkSystemFields are filled by the constructor.
    /// </summary>
    [Serializable]
    [DataContract]
    public class DdxTablesInfoCache
    {
        #region Properties

        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute( "name" )]
        public virtual string Name { get; set; }

        #endregion

        #region Collections

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlArray("Tables")]
        [XmlArrayItem("Table")]
        public virtual List<DdxTablesInfo> Tables { get; set; } = new List<DdxTablesInfo>( 2 );

        #endregion

        #region Caches

        [IgnoreDataMember]
        [XmlIgnore]
        public virtual Dictionary<string, SimpleFieldInfo> SystemFields { get; set; }

        [IgnoreDataMember]
        [XmlIgnore]
        public virtual Dictionary<string, SimpleFieldInfo> LinkSystemFields { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Builds one entry per enum value, keyed by the upper-invariant FieldName so
        /// GetIfSystemField can match any casing. If two values produce the same name, the later
        /// one replaces the earlier. The stored values are the objects the factory returns.
        /// </summary>
        public DdxTablesInfoCache()
        {
            var systemFields = new Dictionary<string, SimpleFieldInfo>( AdvancedEnumsExtensions.EnumHelper<SystemFields>.AllValues.Count() );

            foreach ( var systemField in AdvancedEnumsExtensions.EnumHelper<SystemFields>.AllValues )
            {
                var simpleFieldInfo = SimpleFieldsInfoFactory.BuildSimpleSystemFieldInfo( systemField );

                systemFields[ simpleFieldInfo.FieldName.ToUpperInvariant() ] = simpleFieldInfo;
            }

            SystemFields = systemFields;

            var linkSystemFields = new Dictionary<string, SimpleFieldInfo>( AdvancedEnumsExtensions.EnumHelper<LinkSystemFields>.AllValues.Count() );

            foreach ( var systemField in AdvancedEnumsExtensions.EnumHelper<LinkSystemFields>.AllValues )
            {
                var simpleFieldInfo = SimpleFieldsInfoFactory.BuildSimpleLinkSystemFieldInfo( systemField );

                linkSystemFields[ simpleFieldInfo.FieldName.ToUpperInvariant() ] = simpleFieldInfo;
            }

            LinkSystemFields = linkSystemFields;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Upper-cases the name and checks system fields before link system fields, so a name
        /// present in both resolves to the system field. Returns null for ordinary fields and
        /// throws for null or empty input.
        /// </summary>
        public SimpleFieldInfo GetIfSystemField( string fieldName )
        {
            if ( string.IsNullOrEmpty( fieldName ) )
                throw new ArgumentNullException( nameof( fieldName ) );

            fieldName = fieldName.ToUpperInvariant();

            if(SystemFields.TryGetValue( fieldName, out SimpleFieldInfo result ))
                return result;

            else if ( LinkSystemFields.TryGetValue( fieldName, out result ) )
                return result;

            return null;
        }

        /// <summary>
        /// Asks each table set in list order and returns the first non-empty answer. With an empty
        /// Tables list it returns null without checking the name; otherwise a null or empty name
        /// throws from GetItemKey.
        /// </summary>
        public string GetSequenceName(string sequenceName)
        {
            foreach (var table in Tables)
            {
                var result = table.GetSequenceName( sequenceName );

                if (!string.IsNullOrEmpty(result))
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Same first-hit search as GetSequenceName, so when several databases know a table, the
        /// one earliest in Tables wins.
        /// </summary>
        public string GetTableName(string tableName)
        {
            foreach (var table in Tables)
            {
                var result = table.GetTableName(tableName);

                if (!string.IsNullOrEmpty(result))
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Appends every table set from the other cache without checking for duplicate names. It
        /// keeps this cache's Name unless that is null, and calls RebuildCaches only after all
        /// tables are in. A null Tables list on the other cache adds nothing.
        /// </summary>
        internal void Merge( DdxTablesInfoCache ddxTableInfo )
        {
            if( ddxTableInfo is null )
                throw new ArgumentNullException( nameof( ddxTableInfo ) );

            ddxTableInfo.Tables?.ForEach( table => { Tables.Add( table ); } );

            if( Name is null )
                Name = ddxTableInfo.Name;

            this.RebuildCaches();
        }

        /// <summary>
        /// Remove uses Equals, which DdxTablesInfo does not override, so it matches by reference.
        /// Re-adding the same instance moves it to the end of Tables, but a different instance with
        /// the same Name stays alongside the new one.
        /// </summary>
        public void Add( DdxTablesInfo ddxTablesInfo )
        {
            if( ddxTablesInfo is null )
                throw new ArgumentNullException( nameof( ddxTablesInfo ) );

            Tables.Remove( ddxTablesInfo );

            Tables.Add( ddxTablesInfo );
        }

        /// <summary>
        /// Finds the table set whose Name equals the database key by ordinal comparison, and
        /// creates and appends an empty one on first use. Because the key is upper-cased, database
        /// names that differ only in case share one entry.
        /// </summary>
        public DdxTablesInfo GetOrAddDatabaseTablesInfo( DatabaseGateway databaseGateway )
        {
            var databaseKey = GetDatabaseTablesInfoKey( databaseGateway );

            var result = Tables.FirstOrDefault( tables => tables.Name == databaseKey );

            if( result is null )
            {
                result = new DdxTablesInfo { Name = databaseKey };

                Tables.Add( result );
            }

            return result;
        }

        /// <summary>
        /// Example: a gateway whose DatabaseName is docs yields the key Database 'DOCS'. A null
        /// gateway throws before any lookup.
        /// </summary>
        public string GetDatabaseTablesInfoKey( DatabaseGateway databaseGateway )
        {
            if( databaseGateway is null )
                throw new ArgumentNullException( nameof( databaseGateway ) );

            return $"Database '{databaseGateway.DatabaseName.ToUpperInvariant()}'";
        }

        /// <summary>
        /// Returns the first group found across table sets in list order, or null when none matches
        /// or Tables is empty.
        /// </summary>
        public SimpleParameterGroup FindParameterGroup( Guid parameterGroupGuid )
        {
            SimpleParameterGroup result = null;

            foreach ( var tables in Tables )
            {
                result = tables.FindParameterGroup( parameterGroupGuid );

                if ( result != null )
                    break;
            }

            return result;
        }

        /// <summary>
        /// Unlike the Guid overload, this one rejects null or empty names up front, even when
        /// Tables is empty.
        /// </summary>
        public SimpleParameterGroup FindParameterGroup( string tableName )
        {
            if( string.IsNullOrEmpty( tableName ) )
                throw new ArgumentNullException( nameof( tableName ) );

            SimpleParameterGroup result = null;

            foreach ( var tables in Tables )
            {
                result = tables.FindParameterGroup( tableName );

                if ( result != null )
                    break;
            }

            return result;
        }

        /// <summary>
        /// Collects a match from every table set rather than stopping at the first, keyed by the
        /// set's Name. Sets that share a Name overwrite each other, and the later one wins.
        /// </summary>
        public Dictionary<string, SimpleParameterGroup> FindParameterGroups( string tableName )
        {
            if ( string.IsNullOrEmpty( tableName ) )
                throw new ArgumentNullException( nameof( tableName ) );

            var result = new Dictionary<string, SimpleParameterGroup>( 2 );

            foreach ( var tables in Tables )
            {
                var parameterGroup = tables.FindParameterGroup( tableName );

                if ( parameterGroup != null )
                    result[ tables.Name ] = parameterGroup;
            }

            return result;
        }

        /// <summary>
        /// Like the other FindGroup helpers, this returns null when no group is found. Otherwise it
        /// returns the collection held by the first matching group.
        /// </summary>
        public List<SimpleFieldInfo> FindGroupFields( string tableName )
        {
            var parameterGroup = FindParameterGroup( tableName );

            return parameterGroup?.Fields;
        }

        public List<SimpleFieldInfo> FindGroupFields( Guid parameterGroupGuid )
        {
            var parameterGroup = FindParameterGroup( parameterGroupGuid );

            return parameterGroup?.Fields;
        }

        public HashSet<string> FindGroupIndexes( string tableName )
        {
            var parameterGroup = FindParameterGroup( tableName );

            return parameterGroup?.Indexes;
        }

        public HashSet<string> FindGroupIndexes( Guid parameterGroupGuid )
        {
            var parameterGroup = FindParameterGroup( parameterGroupGuid );

            return parameterGroup?.Indexes;
        }

        public HashSet<string> FindGroupForeignKeys( string tableName )
        {
            return FindParameterGroup( tableName )?.ForeignKeys;
        }

        public HashSet<string> FindGroupForeignKeys( Guid parameterGroupGuid )
        {
            return FindParameterGroup( parameterGroupGuid )?.ForeignKeys;
        }

        #endregion
    }

    #endregion
}
