/*
 * Trims an exported reference's parameter-group structure to what the export settings select, and
 * writes the structure-related parts of the export: the parameter-group tree, per-reference class
 * group settings, and stage schemes with their access groups. The static check methods take a
 * group and its index in a shared collection. They either remove that entry with RemoveAt, or
 * delete the group's unselected parameters and unresolvable event handlers in place. The settings
 * that apply to a group are found by walking the nested ObjectLists tree down from the root
 * settings. The writer methods share the LinkedObjects map and the IncludeStructure flag, and
 * WriteStageAccessGroups refills the _accessesFromStages field on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.TextSerializers;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Stages;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Export.ParameterGroups;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
    /// <summary>
    /// Шлюз для работы с экспортированными данными
    /// </summary>
    public partial class ExportGateway
    {
        #region ExportGateway

        #region Методы
        /// <summary>
        /// Decides whether a group whose settings carry no parameter list may be dropped.
        /// One-to-one tables and one-to-many tables are always kept. A Reference group is dropped
        /// when there are no settings, or when the settings list links and none of them has the
        /// group's id; with Links null it is kept. Every other group type may be dropped.
        /// </summary>
        private static bool CanRemoveParameterGroup( ParameterGroup group, ParameterGroupCollection groups,
            HashSet<int> requiredParameters, ExportDataReferenceSettings settings )
        {
            var groupType = group.GroupType;

            if( groupType == ParameterGroupType.CommonTableOneToOne ||
                groupType == ParameterGroupType.CommonTableOneToOne || 
                groupType == ParameterGroupType.TableOneToMany )
                return false;

            if( groupType == ParameterGroupType.Reference )
            {
                if( settings is null )
                    return true;
                else
                    return settings.Links != null && !settings.Links.Any( l => l.Id == group.Key.Id );
            }

            return true;
        }

        /// <summary>
        /// Applies the settings found for a group to the entry at groups[index], either removing
        /// that entry or filtering its parameters and event handlers. The remove flag comes from
        /// the settings lookup and is false when the root settings have no ObjectLists, so in that
        /// case groups are kept whole.
        /// </summary>
        private static void CheckParameterGroup( int index, ParameterGroup group, ParameterGroupCollection groups,
            HashSet<int> requiredParameters, ReferenceLinkedObjects objects, ExportDataReferenceSettings structureSettings )
        {
            bool remove;
            var settings = GetMasterStructureSettings( group, groups, structureSettings, out remove );

            // A one-to-many table is looked up through its master group. It is dropped here when
            // that master's settings list parameter groups and omit this table's id; with
            // ParameterGroups null the table stays.
            if( group.GroupType == ParameterGroupType.TableOneToMany )
            {
                if( settings?.ParameterGroups != null && 
                    !settings.ParameterGroups.Any( pg => pg.Id == group.Key.Id ) )
                {
                    groups.RemoveAt( index );
                    return;
                }
            }
            
            // With no parameter list there is nothing to filter. The whole group is either
            // dropped, when the lookup allowed removal and CanRemoveParameterGroup agrees, or kept
            // with only its event handlers checked.
            if( settings?.Parameters is null )
            {
                if( remove && CanRemoveParameterGroup( group, groups, requiredParameters, settings ) )
                    groups.RemoveAt( index );
                else
                    CheckEvents( group, objects );
                return;
            }

            if( group.Parameters.IsNullOrEmptyReadOnlyCollection() == false )
            {
                // Walks backwards so that RemoveAt does not shift entries not yet visited. A
                // parameter survives if the settings list it or it is in requiredParameters; for
                // example, ids 5, 6 and 7 with settings {5} and required {7} leave 5 and 7.
                for( var j = group.Parameters.Count - 1; j >= 0; j-- )
                {
                    if( settings == null )
                        throw new InvalidOperationException( nameof( settings ) );

                    var parameterId = group.Parameters[ j ].Key.Id;

                    if( !settings.Parameters.Any( p => p.Id == parameterId ) && !requiredParameters.Contains( parameterId ) )
                        group.Parameters.RemoveAt( j );
                }
            }

            // A group left with no parameters, or that had none to begin with, is removed.
            // One-to-one tables and references are the exception and are kept even when empty.
            if( group.Parameters.IsNullOrEmptyReadOnlyCollection() )
            {
                switch( group.GroupType )
                {
                    case ParameterGroupType.CommonTableOneToOne:
                    case ParameterGroupType.Reference:
                        break;
                    default:
                        groups.RemoveAt( index );
                        return;
                }
            }

            CheckEvents( group, objects );
        }

        /// <summary>
        /// Keeps the link group at groups[index] only if it is selected. When its parent is a
        /// Reference group, the nested settings found for it decide: a missing node removes the
        /// link, and a node with Links null keeps it. Otherwise the root settings decide, again
        /// treating Links null as keeping every link.
        /// </summary>
        private static void CheckLink( int index, ParameterGroup group, ParameterGroupCollection groups, ExportDataReferenceSettings structureSettings )
        {
            var parentGroup = groups.Find( group.MasterGroupId );
            if( parentGroup?.GroupType == ParameterGroupType.Reference )
            {
                // При переносе ссылки между справочниками проверяем только корневую структуру.
                var settings = GetMasterStructureSettings( group, groups, structureSettings, out _ );
                if( settings != null )
                {
                    if( settings.Links is null || settings.Links.Any( l => l.Id == group.Key.Id ) )
                        return;
                }
            }
            else if( structureSettings.Links is null || structureSettings.Links.Any( l => l.Id == group.Key.Id ) )
                return;

            groups.RemoveAt( index );
        }

        /// <summary>
        /// Removes event handlers bound to a class (ClassId above zero) that is not among the
        /// exported reference classes. Handlers with ClassId zero or below are kept. The loop runs
        /// backwards so that removals do not skip entries.
        /// </summary>
        private static void CheckEvents( ParameterGroup group, ReferenceLinkedObjects objects )
        {
            if( group.EventHandlers.IsNullOrEmpty() == false )
            {
                for( var i = group.EventHandlers.Count - 1; i >= 0; i-- )
                {
                    var eventHandler = group.EventHandlers[ i ];
                    if( eventHandler.ClassId > 0 && !objects.ReferenceClasses.Classes.Any( c => c.Key.Id == eventHandler.ClassId ) )
                        group.EventHandlers.RemoveAt( i );
                }
            }
        }

        /// <summary>
        /// Resolves the settings node that governs a group. A one-to-many table is first replaced
        /// by its master group, found in the same collection, and the resolved group is passed to
        /// the validator before its type is read. One-to-one tables use the root settings directly
        /// with removal allowed; every other type goes through the nested search.
        /// </summary>
        private static ExportDataReferenceSettings GetMasterStructureSettings( ParameterGroup group, ParameterGroupCollection groups,
            ExportDataReferenceSettings structureSettings, out bool remove )
        {
            if( group.GroupType == ParameterGroupType.TableOneToMany )
                group = groups.Find( group.MasterGroupId );
            ArgumentsValidator.ThrowIfParameterGroupIsNull( group );

            var groupType = group.GroupType;
            if( groupType == ParameterGroupType.CommonTableOneToOne )
            {
                remove = true;
                return structureSettings;
            }

            return FindMasterStructureSettings( group, structureSettings, out remove );
        }

        /// <summary>
        /// Does a depth-first, pre-order search of the ObjectLists tree for the first list whose
        /// ReferenceId matches the group's id or its MasterGroupId. Example: root lists [A(10,
        /// lists [B(20)])] and a group with id 20; A does not match, and the recursion into A
        /// returns B. The remove flag is false only when the root itself has no ObjectLists, and a
        /// miss in a populated tree returns null with remove true.
        /// </summary>
        private static ExportDataReferenceSettings FindMasterStructureSettings( ParameterGroup group,
            ExportDataReferenceSettings structureSettings, out bool remove )
        {
            remove = true;

            if( structureSettings.ObjectLists is null )
            {
                remove = false;
                return null;
            }

            foreach( var list in structureSettings.ObjectLists )
            {
                if( list.ReferenceId == group.Key.Id || list.ReferenceId == group.MasterGroupId )
                    return list;

                // The recursive call does not change remove, so a nested list with no ObjectLists
                // does not affect the result for later siblings.
                var settings = FindMasterStructureSettings( group, list, out _ );
                if( settings != null )
                    return settings;
            }

            return null;
        }

        /// <summary>
        /// For each exportable linked reference that has any, writes the class group settings of
        /// the groups placed directly under its one-to-one table groups. The ReferenceGroupSettings
        /// array is opened on the first such reference and closed only if it was opened, so nothing
        /// is written when no reference qualifies.
        /// </summary>
        private void ExportAdditionalReferenceSettings( TextDataWriter writer )
        {
            if( !IncludeStructure )
                return;

            var started = false;

            foreach( var pair in LinkedObjects )
            {
                var group = GroupsGateway.GetParameterGroup( pair.Key, true );
                if( CanExportObjectsGroup( group ) == false )
                    continue;

                var groups = pair.Value.ParameterGroupTree;
                var master = groups.GetMasterGroup() ?? throw new InvalidOperationException( nameof( ParameterGroupCollection.GetMasterGroup ) );
                var settings = new List<ClassGroupSettings>();

                foreach( var storage in groups.Where( x => x.GroupType == ParameterGroupType.CommonTableOneToOne ) )
                {
                    foreach( var groupReference in groups.Where( x => x.MasterGroupId == storage.Key.Id ) )
                    {
                        // Lookups that return null are skipped, and the whole reference is skipped
                        // when none of them return settings.
                        var groupSettings = _classesGateway.GetClassGroupSettings( 0, groupReference.Key.Id, Guid.Empty );
                        if( groupSettings != null )
                            settings.Add( groupSettings );
                    }
                }
                if( settings.IsEmpty() ) 
                    continue;

                if( !started )
                {
                    started = true;
                    writer.WriteStartArray( "ReferenceGroupSettings" );
                }

                writer.WriteStartObject( "Reference" );

                // Each entry is keyed by the Id and Guid of the master group from the linked
                // object's own group tree.
                writer.WriteForcedAttribute( "Id", master.Key.Id );
                writer.WriteForcedAttribute( "Guid", master.Key.Guid.ToString() );

                writer.WriteStartArray( "GroupSettings" );

                foreach( var groupSettings in settings )
                    writer.Serialize( groupSettings );

                writer.WriteEndArray();

                writer.WriteEndObject();
            }

            if( started )
                writer.WriteEndArray();
        }
        
        /// <summary>
        /// Always writes a Structure element with a ParameterGroups array, which is left empty when
        /// there are no groups.
        /// </summary>
        private void ExportGroupsStructure( TextDataWriter writer, ParameterGroupCollection groups,
            ExportDataReferenceSettings structureSettings )
        {
            // When any extended-parameter group has virtual parameters, the removal runs on the
            // collection returned by Clone() instead of the one passed in. It strips virtual
            // parameters from every group in that collection, not only from the extended ones.
            if( groups.Exists( group => group.SupportsExtendedParameters && group.Parameters.Exists( parameter => parameter.IsVirtual ) ) )
            {
                groups = groups.Clone();
                foreach( var group in groups )
                    group.Parameters.RemoveAll( parameter => parameter.IsVirtual );
            }

            writer.WriteStartElement( "Structure" );
            writer.WriteStartArray( "ParameterGroups" );
            if( groups.Count > 0 )
            {
                var serializer = new ParameterGroupsSerializer( writer, Database, structureSettings, Mode );
                foreach( var group in groups )
                    serializer.Serialize( group );
            }
            writer.WriteEndArray();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a Stages section holding the schemes used by the exported references and their
        /// stage access groups. Nothing is written without IncludeStructure or when no scheme ids
        /// are found.
        /// </summary>
        private void ExportStages( TextDataWriter writer )
        {
            if( !IncludeStructure )
                return;

            var schemeIds = GetSchemeIds();
            if( schemeIds.Count == 0 )
                return;

            writer.WriteStartElement( "Stages" );

            writer.WriteStartElement( nameof( SchemeData.Schemes ) );
            var schemeGateway = new SchemeStageGateway( this );
            var schemes = schemeGateway.GetSchemes( schemeIds );
            if( !IncludeStructure )
                schemes.Schemes.Clear(); // Для обратной совместимости
            writer.Serialize( schemes );
            writer.WriteEndElement();

            writer.WriteStartArray( "StageAccessGroups" );
            if( IncludeStructure )
                WriteStageAccessGroups( writer, schemes );
            writer.WriteEndArray();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Collects distinct non-zero scheme ids, in first-seen order, from master groups that
        /// support stages and from their reference classes. A pair contributes when object stages
        /// are requested, when its value is null, or when it exports structure and not only
        /// objects.
        /// </summary>
        private List<int> GetSchemeIds()
        {
            var schemeIds = new List<int>();

            foreach( var pair in LinkedObjects )
            {
                var group = GroupsGateway.GetParameterGroup( pair.Key, true );

                if( CanExportObjectsGroup( group ) == false )
                    continue;

                if( IncludeObjectStages || pair.Value == null || ( !pair.Value.ObjectsOnly && pair.Value.IncludeStructure ) )
                {
                    var objects = pair.Value ?? throw new InvalidOperationException( nameof( pair.Value ) );
                    var masterGroup = objects.ParameterGroupTree.GetMasterGroup() ?? throw new InvalidOperationException( nameof( ParameterGroupCollection.GetMasterGroup ) );

                    if( masterGroup.SupportsStages )
                    {
                        if( masterGroup.SchemeId != 0 && schemeIds.Contains( masterGroup.SchemeId ) == false )
                            schemeIds.Add( masterGroup.SchemeId );

                        foreach( var classObject in objects.ReferenceClasses.Classes )
                        {
                            if( classObject.SchemeId != 0 && schemeIds.Contains( classObject.SchemeId ) == false )
                                schemeIds.Add( classObject.SchemeId );
                        }
                    }
                }
            }

            return schemeIds;
        }

        /// <summary>
        /// Serializes one StageAccessGroup per kept stage, user and group entry. An access entry is
        /// kept when it applies to a whole group (UserId 0) or when IncludeAccesses is set, and it
        /// is dropped when its group is temporary. _accessesFromStages is replaced by a new set
        /// holding the group ids of all entries, taken before this filtering.
        /// </summary>
        private void WriteStageAccessGroups( TextDataWriter writer, SchemeData schemeData )
        {
            _accessesFromStages = new HashSet<int>();
            var accessGateway = new AccessGateway( this );

            // Все стадии, для каждой перечень пары пользователь-группа
            var stagesUsersGroups = schemeData.Stages.ToDictionary( s => s.Key.Id, _ => new List<Tuple<int, int>>() ); //stageId: userId-groupId
            // Словарь для для получения Id, зная Guid
            var accessGroups = new Dictionary<int, Guid>(); //groupId: groupGuid 

            foreach( var stage in schemeData.Stages )
            {
                var groupsAndObjects = accessGateway.GetAccess( 0, 0, stage.Key.Id, Common.AccessTypeID.Stage, false, false, Common.AccessRightsLoadOptions.Objects );

                _accessesFromStages.AddRange( groupsAndObjects.Objects.Select( x => x.GroupId ) );

                foreach( var accessObject in groupsAndObjects.Objects )
                {
                    if( IncludeAccesses || accessObject.UserId == 0) // Если в параметрах экспорта не выбрано экспортировать настройки доступа, игнорим доступ пользователей
                    {
                        if( !accessGroups.ContainsKey( accessObject.GroupId ) ) // Проверяем, добавили ли её ранее
                        {
                            // Single expects exactly one loaded group for the entry's group id and
                            // throws otherwise. Temporary groups are never added to accessGroups,
                            // so they are checked again and skipped each time, and the continue
                            // also skips the stage entry.
                            var group = groupsAndObjects.Groups.Single( g => g.Key.Id == accessObject.GroupId );
                            if( group.Temporary )
                                continue; // Пропускаем временные группы
                            accessGroups.Add( accessObject.GroupId, group.Key.Guid ); // Добавляем в словарь id-guid
                        }

                        // Reaching this line means the group id is already in accessGroups, so the
                        // indexer lookup used when writing cannot miss.
                        stagesUsersGroups[ stage.Key.Id ].Add( new Tuple<int, int>( accessObject.UserId, accessObject.GroupId ) );
                    }
                }
            }
            // Словарь пользователей, для которых необходимо получить Guid
            var userIds = stagesUsersGroups.Values.SelectMany( list => list.Select( v => v.Item1 ) ).Where( id => id != 0 ).Distinct().ToArray();
            var users = new Dictionary<int, Guid>( 1 );
            // User ids are resolved to Guids through the system Users reference only when
            // user-level entries exist. Zero is excluded from userIds, and the entry added for it
            // afterwards gives group-wide entries an empty user Guid.
            if( userIds.Length > 0 )
            {
                // Получаем всех пользователей, для которых есть записи в этом списке
                var usersGroup = new ParameterGroupsGateway( this ).GetParameterGroup( SystemParameterGroups.Users, false, false, true, true );
                var usersGateway = new ReferenceGateway( this, usersGroup );
                users = usersGateway.GetGuidKeys( userIds ).ToDictionary( g => g.Id, g => g.Guid );
            }
            users.Add( 0, Guid.Empty );

            foreach( var stage in stagesUsersGroups )
            {
                foreach( var stageAccessGroup in stage.Value )
                {
                    // Entries whose user id did not resolve are skipped. Example: with
                    // IncludeAccesses off, stage 7 with entries (user 0, group 3) and (user 12,
                    // group 3) keeps only the first, written as StageId 7 with an empty UserGuid
                    // and group 3's Guid.
                    if( users.TryGetValue( stageAccessGroup.Item1, out var userGuid ) )
                        writer.Serialize( new StageAccessGroup
                        {
                            StageId = stage.Key,
                            UserGuid = userGuid,
                            AccessGroupGuid = accessGroups[ stageAccessGroup.Item2 ]
                        } );
                }
            }
        }
        #endregion

        #endregion
    }
}
