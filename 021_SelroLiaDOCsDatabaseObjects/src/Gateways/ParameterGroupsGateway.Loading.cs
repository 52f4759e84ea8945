/*
 * Turns rows of a group query into ParameterGroup objects and fills their dependent data on
 * demand. AddToCache reads every row through CreateParameterGroup, which maps columns by their
 * fieldsOrders positions and probes the schema for optional columns, then stores the groups in one
 * cache and their per-group options in another. FillGroupData fills dependent data in a fixed
 * order: parameters first (standard ones merged with extended ones, plus indexes and events chosen
 * by group type), then objects-instances links from one batched query, then signature types. The
 * objects-instances and signature steps skip groups whose data is already set, so a repeated call
 * only loads what is still missing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseObjects.Cache;
using ExtendedParametersFields = SelroLia.DOCs.Data.ExtendedParameters.Fields;
using LinkRequired = SelroLia.DOCs.Model.Structure.LinkRequired;
using ParameterGroupVisibility = SelroLia.DOCs.Model.Structure.ParameterGroupVisibility;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
  public partial class ParameterGroupsGateway : Gateway, IParameterGroupsGateway
  {
    /// <summary>
    /// Adds to stdParameters, in place, each extended parameter whose Key.Id is not already there,
    /// so a standard entry wins when ids clash. Example: standard ids {1,2} and extended ids {2,3}
    /// give {1,2,3}, keeping the standard 2. Nothing happens if either collection is null.
    /// </summary>
    private static void MergeParameterInfoCollections( ParameterInfoCollection stdParameters, ParameterInfoCollection extParameters )
    {
      if( stdParameters == null || extParameters == null )
        return;

      foreach( ParameterInfo extParameter in extParameters )
      {
        if( !stdParameters.Exists( p => p.Key.Id == extParameter.Key.Id ) )
          stdParameters.Add( extParameter );
      }
    }

    /// <summary>
    /// Returns parameters keyed by group id, read only for the groups the collection reports as
    /// lacking them. When there are none, it returns an empty dictionary and runs no query.
    /// </summary>
    private Dictionary<int, ParameterInfoCollection> InternalReadGroupsParameters( ParameterGroupCollection groups )
    {
      int[] groupsIDs = groups.GetGroupsWithoutParameters();
      if( groupsIDs.Length == 0 )
        return new Dictionary<int, ParameterInfoCollection>();

      // The first read, with factory flag true, covers every group in groupsIDs.
      var result = ParametersGatewayFactory.Create( true, this ).GetGroupParameters( groupsIDs );

      var extendedParametersGroupsIds = groups.GetGroupsWithExtendedParameters();
      // Only groups that both lack parameters and have extended parameters get the second read.
      // Example: lacking {5,7,9} and extended {7,11} gives {7}.
      var extendedGroupsIds = groupsIDs.Intersect( extendedParametersGroupsIds );

      if( extendedGroupsIds.Any() )
      {
        var extendedParameters = ParametersGatewayFactory.Create( false, this ).GetGroupParameters( extendedGroupsIds );
        // The per-group results of both reads are combined into the dictionary that is returned.
        result = MergeGroupParameters( result, extendedParameters );
      }

      return result;
    }

    /// <summary>
    /// Signature types are filled one group at a time with no shared list. So each Reference group
    /// that uses all signature types queries them on its own.
    /// </summary>
    private void FillGroupData( ParameterGroupCollection groups, bool fillParameters, bool fillSignatureTypes, bool fillInstances )
    {
      if( fillParameters )
        FillParameters( groups );

      if( fillInstances )
        LoadObjectsInstancesData( groups );

      if( !fillSignatureTypes )
        return;

      foreach( var group in groups )
        FillSignatureTypes( group );
    }

    /// <summary>
    /// Wraps the single group in a collection so it takes the same batched path as a whole set.
    /// </summary>
    private void FillParameters( ParameterGroup group )
    {
      ParameterGroupCollection groups = new ParameterGroupCollection();
      groups.Add( group );

      FillParameters( groups );
    }

    /// <summary>
    /// Parameters and indexes are each read in one batch for all groups before the loop. The loop
    /// then hands each group its share.
    /// </summary>
    private void FillParameters( ParameterGroupCollection groups )
    {
      if( groups.IsNullOrEmpty() )
        return;

      var groupsParameters = InternalReadGroupsParameters( groups );
      var indexesGateway = new IndexesGateway( this );

      // Indexes are read only for the groups the collection reports as lacking them.
      var groupsIndexes = indexesGateway.GetGroupIndexes( groups.GetGroupsWithoutIndexes() );
      // Gathers the groups that FillReferenceParameters adds while filling. Their events and
      // handlers are then loaded together in one batch after the loop.
      var groupsWithEvents = new List<ParameterGroup>();

      foreach( ParameterGroup group in groups )
      {
        // Group types not named in this switch are left untouched. Link groups are given an empty
        // parameter collection instead of a read.
        switch( group.GroupType )
        {
          case ParameterGroupType.Reference:
          case ParameterGroupType.TableOneToMany:
          case ParameterGroupType.HierarchyTable:
            FillReferenceParameters( group, groupsParameters, groupsIndexes, groupsWithEvents );
            break;

          case ParameterGroupType.CommonTableOneToOne:
          case ParameterGroupType.Table:
            FillGroupParameters( group, groupsParameters );
            break;

          case ParameterGroupType.Link:
            group.Parameters = new ParameterInfoCollection();
            break;
        }
      }

      if( groupsWithEvents.Count > 0 )
      {
        // Events are loaded before their handlers, for the same list of groups.
        var eventsGateway = new EventHandlersGateway( this );
        eventsGateway.LoadEvents( groupsWithEvents );
        eventsGateway.LoadEventHandlers( groupsWithEvents );
      }
    }

    /// <summary>
    /// Sets SignatureTypes at most once per group. A group without signature support, or with types
    /// already set, is left as it is. When a cachedSignatures list is passed, an empty list is
    /// filled on first use. Every later Reference group that uses all types is then given that same
    /// list object, so they all share one list. Without a list, each call queries all signature
    /// types.
    /// </summary>
    private void FillSignatureTypes( ParameterGroup group, List<SignatureType> cachedSignatures = null )
    {
      if( !group.SupportsSignature )
        return;

      if( group.SignatureTypes != null )
        return;

      // Cleared first, so the all-types and default branches both leave it null. Only the
      // per-group branch fills it.
      group.SignatureTypeIds = null;

      switch( group.GroupType )
      {
        case ParameterGroupType.Reference:
          if( group.UseAllSignatureTypes )
          {
            if( cachedSignatures == null )
            {
              group.SignatureTypes = new SignatureTypeGateway( this ).GetSignatureTypes();
              return;
            }

            if( cachedSignatures.Count == 0 )
              cachedSignatures.AddRange( new SignatureTypeGateway( this ).GetSignatureTypes() );

            group.SignatureTypes = cachedSignatures;
            return;
          }

          // Per-group types are read by the group's id, and their ids are copied to
          // SignatureTypeIds.
          group.SignatureTypes = new SignatureTypeGateway( this ).GetSignatureTypes( group.Key.Id );
          group.SignatureTypeIds = group.SignatureTypes.Select( x => x.Key.Id ).ToList();
          break;

        default:
          // A non-Reference group with signature support gets an empty list. Because the list is
          // no longer null, later calls skip the group.
          group.SignatureTypes = new List<SignatureType>();
          break;
      }
    }

    /// <summary>
    /// Makes one call per group that supports signature, always passing 0 as the second argument. A
    /// null result is stored as an empty string.
    /// </summary>
    private void FillSigningParametersData( IEnumerable<ParameterGroup> groups )
    {
      var supportsSignatureGroups = groups.Where( x => x.SupportsSignature );
      if( supportsSignatureGroups.IsNullOrEmpty() )
        return;

      var gateway = new SignatureGateway( this );

      foreach( var group in supportsSignatureGroups )
      {
        group.SigningParametersData = gateway.GetSigningParametersData( group.Key.Id, 0 ) ?? string.Empty;
      }
    }

    /// <summary>
    /// Runs the batch query for this one group only when the group is non-null and has no data yet.
    /// </summary>
    internal void LoadObjectsInstancesData( ParameterGroup group )
    {
      if( group != null && group.ObjectsInstancesData == null )
      {
        var groups = new ParameterGroupCollection();
        groups.Add( group );

        LoadObjectsInstancesData( groups );
      }
    }

    private void LoadObjectsInstancesData( ParameterGroupCollection groups )
    {
      // A group qualifies either as a master (SupportsObjectsInstances) or as an implementation
      // (IsObjectsInstancesImpl). This filter is a lazy query, so it is evaluated again each time
      // it is used below.
      var supportsObjInstancesGroups = groups.Where( x => ( x.SupportsObjectsInstances || x.IsObjectsInstancesImpl ) && x.ObjectsInstancesData == null );
      if( supportsObjInstancesGroups.IsNullOrEmpty() )
        return;

      var query = SelectQueryBuilder.Create( SystemTables.ObjectsInstances, Database )
        .AddField( Fields.ObjectsInstances.MasterReferenceID )
        .AddField( Fields.ObjectsInstances.InstancesReferenceID )
        .AddField( Fields.ObjectsInstances.LinkToObjectID )
        .AddField( Fields.ObjectsInstances.LinkToHierarchyID )
        .AddField( Fields.ObjectsInstances.InstanceMainClassID )
        .AddField( Fields.ObjectsInstances.LinkToInstancesMappingID )
        .AddField( Fields.ObjectsInstances.LinkToAltRepID );

      // The OR block matches rows whose master id is one of the master groups, or whose instances
      // id is one of the implementation groups.
      var block = query.Where.AddBlock( LogicalOperatorType.Or );
      block.AddOneOfTerm( Fields.ObjectsInstances.MasterReferenceID, supportsObjInstancesGroups.Where( x => x.SupportsObjectsInstances ).Select( x => x.Key.Id ) );
      block.AddOneOfTerm( Fields.ObjectsInstances.InstancesReferenceID, supportsObjInstancesGroups.Where( x => x.IsObjectsInstancesImpl ).Select( x => x.Key.Id ) );

      using( new DatabaseSession( Database ) )
      {
        using( DbDataReader reader = query.ExecuteReader() )
        {
          while( reader.Read() )
          {
            // Column positions follow the AddField order above. Position 0 is the master
            // reference, 1 is the instances reference, and 2 to 6 are the link ids.
            int referenceId = reader.GetInt32( 0 );
            int productInstanceId = reader.GetInt32( 1 );

            // The lazy filter is evaluated again for each row, so a group that got data from an
            // earlier row no longer matches. Each group therefore keeps the first row that matches
            // it.
            var affectedGroups = supportsObjInstancesGroups.Where( x => x.Key.Id == referenceId || x.Key.Id == productInstanceId );

            // One data object is shared by every group the row matches, for example a master group
            // and its implementation group loaded in the same batch.
            var instancesData = new ObjectsInstancesData
            {
              MasterReferenceID = referenceId,
              InstancesReferenceID = productInstanceId,
              LinkToObjectID = reader.GetInt32( 2 ),
              LinkToHierarchyID = reader.GetInt32( 3 ),
              InstanceMainClassID = reader.GetInt32( 4 ),
              LinkToInstancesMappingID = reader.GetInt32( 5 ),
              LinkToAltRepID = reader.GetInt32( 6 )
            };

            foreach( var group in affectedGroups )
            {
              group.ObjectsInstancesData = instancesData;
            }
          }
        }
      }
    }

    /// <summary>
    /// Builds a group from the current row. Columns 0 to 4 are read at fixed positions, so the
    /// query must select id, guid, table name, log table name and log flag first. All other columns
    /// are found through fieldsOrders. Required columns use the indexer and throw
    /// KeyNotFoundException when they are missing. Optional columns use ContainsKey or TryGetValue
    /// and fall back to false, 0, an empty string, Guid.Empty or null.
    /// </summary>
    private ParameterGroup CreateParameterGroup( DbDataReader reader, Dictionary<Enum, int> fieldsOrders )
    {
      // CheckAccess keeps only the size of the stored value, so -3 and 3 both become 3.
      // LinkRequired falls back to enum value 0 when its column is absent.
      var group = new ParameterGroup
      {
        Key =
        {
          Id = reader.GetInt32( 0 ),
          Guid = reader.GetGuid( 1 )
        },
        TableName = reader.GetString( 2 ),
        LogDataTableName = fieldsOrders.ContainsKey( Fields.ParameterGroups.LogDataTableName ) && !reader.IsDBNull( 3 ) ? reader.GetString( 3 ) : string.Empty,
        LogData = fieldsOrders.ContainsKey( Fields.ParameterGroups.LogData ) && reader.GetInt32( 4 ) != 0,
        Caption = reader.GetString( fieldsOrders[Fields.ParameterGroups.Caption] ),
        MasterGroupId = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.MasterGroupID] ),
        SlaveGroupId = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.SlaveGroupID] ),
        GroupType = (ParameterGroupType)reader.GetInt32( fieldsOrders[Fields.ParameterGroups.Type] ),
        Visibility = (ParameterGroupVisibility)reader.GetInt32( fieldsOrders[Fields.ParameterGroups.Visible] ),
        Icon = !fieldsOrders.ContainsKey( Fields.ParameterGroups.Icon ) || reader.IsDBNull( fieldsOrders[Fields.ParameterGroups.Icon] ) ? null : (byte[])reader.GetValue( fieldsOrders[Fields.ParameterGroups.Icon] ),
        Description = reader.GetString( fieldsOrders[Fields.ParameterGroups.Comment] ),
        DefaultParameterId = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.DefaultParameterID] ),
        ObjectFormat = fieldsOrders.TryGetValue( Fields.ParameterGroups.ObjectFormat, out int index ) ? reader.GetString( index ) : string.Empty,
        HierarchyType = (ParameterGroupHierarchyType)reader.GetInt32( fieldsOrders[Fields.ParameterGroups.HierarchyType] ),
        ActivityStatus = (GroupActivityStatus)reader.GetInt32( fieldsOrders[Fields.ParameterGroups.ActivityStatus] ),
        SupportsClasses = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.SupportsClasses] ) != 0,
        SupportsDesktop = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.SupportsDesktop] ) != 0,
        SupportsRecycleBin = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.SupportsRecycleBin] ) != 0,
        SupportsSystemObjects = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.SupportsSystemObjects] ) != 0,
        SupportsObjectsInstances = fieldsOrders.ContainsKey( Fields.ParameterGroups.SupportsObjectsInstances ) && reader.GetInt32( fieldsOrders[Fields.ParameterGroups.SupportsObjectsInstances] ) != 0,
        IsObjectsInstancesImpl = fieldsOrders.ContainsKey( Fields.ParameterGroups.IsObjectsInstancesImpl ) && reader.GetInt32( fieldsOrders[Fields.ParameterGroups.IsObjectsInstancesImpl] ) != 0,
        SupportsStructureTypes = fieldsOrders.ContainsKey( Fields.ParameterGroups.SupportsStructureTypes ) && reader.GetInt32( fieldsOrders[Fields.ParameterGroups.SupportsStructureTypes] ) != 0,
        CheckAccess = Math.Abs( reader.GetInt32( fieldsOrders[Fields.ParameterGroups.CheckAccess] ) ),
        SupportsEncryption = fieldsOrders.TryGetValue( Fields.ParameterGroups.SupportsEncryption, out index ) && reader.GetInt32( index ) != 0,
        SupportsPrototype = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.SupportsPrototypes] ) != 0,
        LinkType = (LinkType)reader.GetInt32( fieldsOrders[Fields.ParameterGroups.LinkType] ),
        LinkVisibility = (LinkVisibility)reader.GetInt32( fieldsOrders[Fields.ParameterGroups.LinkVisibility] ),
        SupportsOrder = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.SupportsOrder] ) != 0,
        SystemType = (SystemObjectType)reader.GetInt32( fieldsOrders[Fields.ParameterGroups.SystemType] ),
        SupportsSignature = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.SupportsSignature] ) != 0,
        UseAllSignatureTypes = fieldsOrders.TryGetValue( Fields.ParameterGroups.UseAllSignatureTypes, out index ) && reader.GetInt32( index ) != 0,
        SupportsStages = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.SupportsStages] ) != 0,
        SupportsRevisions = fieldsOrders.TryGetValue( Fields.ParameterGroups.SupportsRevisions, out index ) && reader.GetInt32( index ) != 0,
        RevisionNamingRuleGuid = fieldsOrders.TryGetValue( Fields.ParameterGroups.RevisionNamingRuleGuid, out index ) ? reader.GetGuid( index ) : Guid.Empty,
        ConfiguratorGuid = fieldsOrders.TryGetValue( Fields.ParameterGroups.ConfiguratorGuid, out index ) ? reader.GetGuid( index ) : Guid.Empty,
        UniqueIndexId = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.UniqueIndexID] ),
        SchemeId = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.SchemeID] ),
        DefaultStageId = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.DefaultStageID] ),
        PrivateFolderPrototypeId = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.PrivateFolderPrototypeID] ),
        DoubleDirectionLink = fieldsOrders.TryGetValue( Fields.ParameterGroups.DoubleDirectionLink, out index ) && reader.GetInt32( index ) != 0,
        UserControl = reader.GetString( fieldsOrders[Fields.ParameterGroups.UserControl] ),
        SelectionPath = reader.GetString( fieldsOrders[Fields.ParameterGroups.SelectionPath] ),
        CanChangeClass = reader.GetInt32( fieldsOrders[Fields.ParameterGroups.CanChangeClass] ) != 0,
        LinkRequired = (LinkRequired)( fieldsOrders.TryGetValue( Fields.ParameterGroups.LinkRequired, out index ) ? reader.GetInt32( index ) : 0 ),
        SupportsExtendedParameters = fieldsOrders.TryGetValue( Fields.ParameterGroups.SupportsExtendedParameters, out index ) && reader.GetInt32( index ) != 0,
        IsAsymmetricLink = fieldsOrders.TryGetValue( Fields.ParameterGroups.IsAsymmetricLink, out index ) && reader.GetInt32( index ) != 0,
        SupportsMandatoryAccess = fieldsOrders.TryGetValue( Fields.ParameterGroups.SupportsMandatoryAccess, out index ) && reader.GetInt32( index ) != 0,
        DefaultAccessLevel = fieldsOrders.TryGetValue( Fields.ParameterGroups.DefaultAccessLevel, out index ) ? reader.GetInt32( index ) : 0,
        SupportsOwner = fieldsOrders.TryGetValue( Fields.ParameterGroups.SupportsOwner, out index ) && reader.GetInt32( index ) != 0,
        SupportsConfigurationSettings = fieldsOrders.TryGetValue( Fields.ParameterGroups.SupportsConfigurationSettings, out index ) && reader.GetInt32( index ) != 0,
        SupportsActivityDates = fieldsOrders.TryGetValue( Fields.ParameterGroups.SupportsActivityDates, out index ) && reader.GetInt32( index ) != 0,
        SupportsDesignContexts = fieldsOrders.TryGetValue( Fields.ParameterGroups.SupportsDesignContexts, out index ) && reader.GetInt32( index ) != 0,
        SupportsApplicability = fieldsOrders.TryGetValue( Fields.ParameterGroups.SupportsApplicability, out index ) && reader.GetInt32( index ) != 0,
        SearchQueryLinkFilter = fieldsOrders.TryGetValue( Fields.ParameterGroups.SearchQueryLinkFilter, out index ) ? reader.GetString( index ) : string.Empty,
        SearchQueryLinkPathToFilter = fieldsOrders.TryGetValue( Fields.ParameterGroups.SearchQueryLinkPathToFilter, out index ) ? reader.GetString( index ) : string.Empty
      };
      // System parameters are derived from the group as built by the initializer above.
      group.SystemParameters = GetSystemParameters( group );

      // The schema probes run on a clone of Database with its own session, which is committed once
      // both probes finish.
      using( var database = Database.Clone() )
      using( var session = database.CreateSession( null, true, IsolationLevel.Unspecified ) )
      {
        // The author access group is read only when the access-rights table has the access type
        // column. The reader must then carry the access group column in fieldsOrders, and a NULL
        // there becomes 0.
        if( _columnsCache.CheckColumnExists( database, SystemTables.xAccessRights, Fields.xAccessRights.AccessTypeID ) )
        {
          index = fieldsOrders[Fields.xAccessRights.AccessGroupID];
          group.AuthorAccessGroupId = !reader.IsDBNull( index ) ? reader.GetInt32( index ) : 0;
        }

        // Reset first, so the group ends with no storage when it lacks extended parameters or the
        // database lacks the storage column.
        group.ExtendedParametersStorage = null;
        if( group.SupportsExtendedParameters && _columnsCache.CheckColumnExists( database, StorageTables.ExtendedParametersStorages, ExtendedParametersFields.ExtendedParametersStorages.PK ) )
        {
          index = fieldsOrders[ExtendedParametersFields.ExtendedParametersStorages.PK];
          var storageId = !reader.IsDBNull( index ) ? reader.GetInt32( index ) : 0;

          index = fieldsOrders[ExtendedParametersFields.ExtendedParametersStorages.Guid];
          var storageGuid = !reader.IsDBNull( index ) ? reader.GetGuid( index ) : Guid.Empty;

          index = fieldsOrders[ExtendedParametersFields.ExtendedParametersStorages.Name];
          var storageName = !reader.IsDBNull( index ) ? reader.GetString( index ) : null;

          index = fieldsOrders[ExtendedParametersFields.ExtendedParametersStorages.LogTableName];
          var logTableName = !reader.IsDBNull( index ) ? reader.GetString( index ) : null;

          // A storage is attached only when both id and guid are set, so a NULL in either column
          // leaves it null. The name and log table name may stay null.
          if( storageId != 0 && storageGuid != Guid.Empty )
          {
            group.ExtendedParametersStorage = new ExtendedParametersStorage( storageId, storageGuid, storageName, logTableName );
          }
        }
        session.Commit();
      }

      return group;
    }

    /// <summary>
    /// Collects per-group options from the row. The only option read is the access direction, keyed
    /// by its enum name and stored as integer text, so 2 becomes "2". When that column is absent,
    /// the result is an empty dictionary.
    /// </summary>
    private static Dictionary<string, string> CreateParameterGroupOptions( DbDataReader reader, Dictionary<Enum, int> fieldsOrders )
    {
      var options = new Dictionary<string, string>();
      if( fieldsOrders.TryGetValue( Fields.AccessRightsCache.arc_AccessDirection, out int index ) )
      {
        options[Fields.AccessRightsCache.arc_AccessDirection.EnumToString()] = reader.GetInt32( index ).ToString();
      }
      return options;
    }

    /// <summary>
    /// Reads every remaining row, building each group and its options from the same row. It then
    /// adds all the groups to ParameterGroupCache and sets the options under each group's id. A
    /// null reader yields an empty collection, which is still passed to both caches. No dependent
    /// data, such as parameters or signature types, is filled here.
    /// </summary>
    public ParameterGroupCollection AddToCache( DbDataReader reader, Dictionary<Enum, int> fieldsOrders )
    {
      var groupsWithOptions = new List<(ParameterGroup Group, Dictionary<string, string> Options)>();

      if( reader != null )
      {
        while( reader.Read() )
        {
          groupsWithOptions.Add( (CreateParameterGroup( reader, fieldsOrders ), CreateParameterGroupOptions( reader, fieldsOrders ) ) );
        }
      }

      // Groups keep the order in which the reader returned their rows.
      var groups = new ParameterGroupCollection( groupsWithOptions.Select( x => x.Group ) );

      ParameterGroupCache.Add( groups );
      ParameterGroupOptionsCache.Set( groupsWithOptions.Select( x => (x.Group.Key.Id, x.Options ) ) );

      return groups;
    }

    /// <summary>
    /// Walks up the MasterGroupId links until it reaches a Reference or Multiple group, which may
    /// be the group passed in. If a group on the way has no master (id 0) or its master cannot be
    /// found, the call throws InvalidOperationException. A cycle in the master links would never
    /// end. While an import saves its groups (before it maps their ids), the groups it saved
    /// name their owners by the file's ids: importContext then gives each owner's saved id.
    /// </summary>
    public ParameterGroup GetMasterGroup( ParameterGroup group, Import.ImportContext importContext = null )
    {
      if( group == null )
        throw new ArgumentNullException( nameof( group ) );

      // The loop stops only at a group whose type is Reference. If the group passed in already is
      // one, it is returned unchanged.
      while( group.GroupType != ParameterGroupType.Reference )
      {
        if( group.MasterGroupId == 0 )
          throw new InvalidOperationException();

        // A mapped id from importContext takes precedence. When the context is null or gives 0,
        // the stored MasterGroupId is used instead. Example: a stored 40 mapped to 112 loads group
        // 112, while an unmapped 40 loads group 40.
        int masterGroupId = importContext?.FindNewObject( group.MasterGroupId, ImportedObjectType.ParameterGroup ) ?? 0;
        group = GetParameterGroup( masterGroupId != 0 ? masterGroupId : group.MasterGroupId, true ) ?? throw new InvalidOperationException( nameof( group ) );
      }

      return group;
    }
  }
}
