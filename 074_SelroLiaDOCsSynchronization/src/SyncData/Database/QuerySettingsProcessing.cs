/*
 * Builds a paired table read settings object and table structure for a data source, then attaches
 * related tables along the source's hierarchy and relations. The public BuildAsync reuses the pair
 * cached on the settings data if there is one. Otherwise it builds the root pair, walks the simple
 * or complex hierarchy and each non-inner relation, and caches the result. Each relation step
 * builds a pair for the link and a pair for the slave source, joins them to the parent with
 * AddRelation, and then recurses into the slave's own relations.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Synchronization.Database;
using SelroLia.DOCs.Synchronization.Database.Queries;
using SelroLia.DOCs.SyncData.Model.Service;
using TermGroup = SelroLia.DOCs.Synchronization.Database.Queries.TermGroup;

namespace SelroLia.DOCs.Synchronization.SyncData.Database
{
    internal static class QuerySettingsProcessing
    {
        public static async ValueTask<(TableReadSettings, TableData)> BuildAsync( LoadSettingsData settingsData, int count, int offset, bool readMode, TermGroup where )
        {
            TableReadSettings settings;
            TableData structure;

            if( settingsData.Cache is not null )
            {
                (settings, structure) = settingsData.Cache;
            }
            else
            {
                (settings, structure) = await BuildAsync( settingsData ).ConfigureAwait( false );

                await BuildRelationsAsync( settings, structure, settingsData.DataReferenceInfo ).ConfigureAwait( false );

                // The cache is stored only after the relation tree is complete, so a cache hit
                // returns the fully linked pair.
                settingsData.Cache = new( settings, structure );
            }

            // Paging, read mode and filter are written onto the reused Option on every call, so
            // they are never part of the cache; a null where clears any earlier filter.
            settings.Option.Top = count;
            settings.Option.Offset = offset;
            settings.Option.ReadMode = readMode;
            settings.Option.Where = where?.ToServiceData() as SelroLia.DOCs.SyncData.Model.Service.TermGroup;

            return (settings, structure);
        }

        /// <summary>
        /// A source with neither hierarchy kind gets only its plain relations; inner relations are
        /// skipped in both cases.
        /// </summary>
        private static async ValueTask BuildRelationsAsync( TableReadSettings settings, TableData structure, SyncDataReferenceInfo dataReferenceInfo )
        {
            if( dataReferenceInfo.DataHierarchyInfo is SyncDataSimpleHierarchyInfo dataHierarchyInfo )
            {
                await BuildSimpleHierarchyAsync( settings, structure, dataHierarchyInfo ).ConfigureAwait( false );
            }
            else if( dataReferenceInfo.DataHierarchyInfo is SyncDataComplexHierarchyInfo complexHierarchyInfo )
            {
                await BuildComplexHierarchyAsync( settings, structure, dataReferenceInfo, complexHierarchyInfo ).ConfigureAwait( false );
            }

            foreach( var relation in dataReferenceInfo.GetAvailableDataRelations() )
            {
                if( IsInnerRelation( dataReferenceInfo, relation ) )
                    continue;

                await BuildRelationAsync( settings, structure, relation ).ConfigureAwait( false );
            }
        }

        private static async ValueTask BuildSimpleHierarchyAsync( TableReadSettings settings, TableData structure, SyncDataSimpleHierarchyInfo dataHierarchyInfo )
        {
            if( !dataHierarchyInfo.IsHierarchyByRelations )
                return;

            var dataRelationInfos = dataHierarchyInfo.GetHierarchyByRelationsDataRelationInfos();

            // The set is keyed by relation hash code and shared by every relation of this
            // hierarchy, so relations with equal hash codes are built only once.
            var buildedRelations = new System.Collections.Generic.HashSet<int>( dataRelationInfos.Count );
            foreach( var relation in dataRelationInfos )
            {
                await BuildRelationAsync( settings, structure, relation, dataRelationInfos, buildedRelations ).ConfigureAwait( false );
            }
        }

        private static async ValueTask BuildComplexHierarchyAsync( TableReadSettings settings, TableData structure, SyncDataReferenceInfo dataReferenceInfo, SyncDataComplexHierarchyInfo dataHierarchyInfo )
        {
            var sourceKey = dataReferenceInfo.SourceKey;
            // When the hierarchy reads from another source, an intermediate pair is chained in,
            // and settings and structure are replaced by the returned pair. The following
            // relations therefore attach to the hierarchy's table instead of the root.
            if( !Equals( sourceKey, dataHierarchyInfo.SourceKey ) )
            {
                var linkSettingsData = new LoadSettingsData( dataHierarchyInfo );
                var (linkSettings, linkStructure) = await BuildAsync( linkSettingsData ).ConfigureAwait( false );

                (settings, structure) = await BuildRelationAsync( linkSettingsData, settings, structure, linkSettings, linkStructure ).ConfigureAwait( false );
            }

            foreach( var relation in dataHierarchyInfo.GetAvailableDataRelations() )
            {
                if( IsInnerRelation( dataHierarchyInfo, relation ) )
                    continue;

                await BuildRelationAsync( settings, structure, relation ).ConfigureAwait( false );
            }
        }

        /// <summary>
        /// A relation is inner when its slave key is virtual, or when it points back at the group's
        /// own source with empty master and slave key names (&amp;&amp; binds before ||). A null
        /// slave key is never inner.
        /// </summary>
        private static bool IsInnerRelation( SyncDataReferenceGroup dataReferenceGroup, SyncDataRelationInfo dataRelationInfo )
        {
            if( dataRelationInfo.SlaveReferenceKey is null )
                return false;

            return dataRelationInfo.SlaveReferenceKey is VirtualKey || Equals( dataRelationInfo.SlaveReferenceKey, dataReferenceGroup.SourceKey ) && string.IsNullOrEmpty( dataRelationInfo.MasterKey ) && string.IsNullOrEmpty( dataRelationInfo.SlaveKey );
        }

        private static async ValueTask BuildRelationAsync( TableReadSettings settings, TableData structure, SyncDataRelationInfo dataRelationInfo, System.Collections.Generic.IReadOnlyCollection<SyncDataRelationInfo> dataRelationInfos = null, System.Collections.Generic.HashSet<int> buildedRelations = null )
        {
            if( buildedRelations is not null )
            {
                var hashCode = dataRelationInfo.GetHashCode();
                // Add returns false for a hash code already recorded, and the relation is then
                // ignored.
                if( !buildedRelations.Add( hashCode ) )
                    return;
            }

            var linkDataReferenceInfo = dataRelationInfo.GetCachedSlaveDataReferenceInfo();
            // A missing or unavailable slave source drops the relation without adding anything to
            // the parent.
            if( linkDataReferenceInfo is null || !linkDataReferenceInfo.IsAvailable )
                return;

            var linkSettingsData = new LoadSettingsData( dataRelationInfo, dataRelationInfos, buildedRelations );
            // This pair describes the link itself, built from the relation and its hierarchy
            // context.
            var (linkSettings, linkStructure) = await BuildAsync( linkSettingsData ).ConfigureAwait( false );

            // This second settings data describes the slave source, whose pair is attached below
            // the link pair.
            var linkSettingsData1 = await LoadSettingsData.CreateAsync( linkDataReferenceInfo ).ConfigureAwait( false );

            (settings, structure) = await BuildRelationAsync( linkSettingsData1, settings, structure, linkSettings, linkStructure ).ConfigureAwait( false );

            // Recursion continues from the slave pair, so nested relations hang under the slave
            // and not under the original parent.
            await BuildRelationsAsync( settings, structure, linkDataReferenceInfo ).ConfigureAwait( false );
        }

        /// <summary>
        /// Builds the slave pair, registers it under linkSettings and linkStructure on the parent
        /// objects, and returns it so callers can attach further relations to it.
        /// </summary>
        private static async ValueTask<(TableReadSettings, TableData)> BuildRelationAsync( LoadSettingsData settingsData, TableReadSettings settings, TableData structure, TableReadSettings linkSettings, TableData linkStructure )
        {
            var (linkSettings1, linkStructure1) = await BuildAsync( settingsData ).ConfigureAwait( false );

            settings.AddRelation( linkSettings, linkSettings1 );
            structure.AddRelation( linkStructure, linkStructure1 );

            return (linkSettings1, linkStructure1);
        }

        private static async ValueTask<(TableReadSettings, TableData)> BuildAsync( LoadSettingsData settingsData )
        {
            // Options are matched by table name, ignoring case. The fallback is an option with a
            // null table name, which acts as the default for any table.
            var option = settingsData.Options.FirstOrDefault( opt => string.Equals( opt.TableName, settingsData.TableName, StringComparison.OrdinalIgnoreCase ) );
            if( option is null )
                option = settingsData.Options.FirstOrDefault( opt => opt.TableName is null );

            var schema = await settingsData.DatabaseConnection.GetSchemaAsync( settingsData.DataProvider.Token ).ConfigureAwait( false );

            if( option is null && schema.Tables.Count == 1 )
            {
                option = settingsData.Options.FirstOrDefault();
                if( option?.TableName is not null )
                    option = null;
            }

            // With no matching option, default query options are used.
            option ??= new SelectQueryOptions();

            // RowErrorProcessing is filled from the schema's file extension only when unset, and
            // this writes into the chosen option object itself.
            option.RowErrorProcessing ??= DatabaseDataHelper.IsRowErrorProcessing( schema.FileExtension );

            var readSettings = new TableReadSettings( settingsData.RuleGuid, settingsData.TableName, settingsData.IdColumnName, settingsData.QueryColumnNames, option, settingsData.SlaveIdColumnName );
            // The structure takes its id column names from readSettings, so both objects agree on
            // them.
            var structure = new TableData( settingsData.RuleGuid, settingsData.TableName, readSettings.IdColumnName, readSettings.SlaveIdColumnName, settingsData.AllColumnNames, option.RowErrorProcessing.Value );
            return (readSettings, structure);
        }
    }
}
