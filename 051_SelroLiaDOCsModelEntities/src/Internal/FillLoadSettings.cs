/*
 * Turns client-side entity load settings, a filter and paging or hierarchy options into
 * server-side `Data.EntityLoadSettings`, and maps the dataset tables the server returns into
 * entity mappings. Each public `CreateLoadSettings`/`CreateLoadSettingsAsync` overload does the
 * same three steps. It builds a full server filter through `FillFilters`, then passes it to the
 * core overload that fills parameters, states, order and paging, and finally attaches link
 * settings and per-group configuration filters through `BuildLinks`. The async variants differ
 * only in awaiting filter creation, description lookups and filter conversion with the token.
 * `FillTables` walks the returned dataset parts, wraps each matching table in a mapping and sums
 * the row counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Entities.Extensions;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Structure.Builders;
using Filter = SelroLia.DOCs.Model.Search.Filter;
using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using ParameterInfo = SelroLia.DOCs.Model.Structure.ParameterInfo;

namespace SelroLia.DOCs.Model.Entities.Internal
{
    internal static class FillLoadSettings
    {
        /// <summary>Производит подготовку настроек для загрузки сущности.</summary>
        /// <param name="loadSettings">Настройки физической загрузки объекта.</param>
        /// <param name="filter">Фильтр загружаемых объектов.</param>
        /// <param name="rootObject">Родительский объект.</param>
        /// <param name="formulaContext">Контекст для вычисления значений формулы в фильтре.</param>
        /// <param name="isSlave">Признак того, что идёт поиск в таблице подчинённого справочника.</param>
        public static Data.EntityLoadSettings CreateLoadSettings(
            EntityLoadSettings loadSettings, Filter filter, ReferenceObject rootObject, MacroContext formulaContext, bool isSlave,
            bool objectsOnly = false, ObjectIterator iterator = null, int offset = 0, int count = 0, bool countOnlyMode = false, bool onlyChildren = false)
        {
            // Checked before anything else, because `MasterGroup` is read from `loadSettings`
            // right after.
            if (loadSettings == null)
                throw new ArgumentNullException(nameof(loadSettings));

            var masterGroup = loadSettings.MasterGroup;

            // An inactive group is rejected before any filter is built, so no server request is
            // prepared for it.
            if (masterGroup.ActivityStatus != GroupActivityStatus.Normal)
                throw new ReferenceIsNotActiveException(masterGroup.Name);

            // A root object only matters for a hierarchical group: for a flat group it is silently
            // dropped. For a hierarchical group it must belong to the same reference (its
            // `Reference.Id` equals the master group id), otherwise `InvalidOperationException` is
            // thrown.
            if (!masterGroup.HasHierarchy)
                rootObject = null;
            else if (rootObject != null && rootObject.Reference.Id != masterGroup.Id)
                throw new InvalidOperationException(nameof(rootObject));

            // The root object, formula context and iterator go into the server filter, while
            // paging and root restriction are applied separately by the core overload.
            var serverFilter = FillFilters.CreateFullServerFilter(loadSettings, filter, isSlave, rootObject, formulaContext, iterator);
            var settings = CreateLoadSettings(loadSettings, serverFilter, rootObject, objectsOnly, iterator, offset, count, countOnlyMode, onlyChildren);
            // In count-only mode the core overload leaves parameters null, so there are no columns
            // to join links to and link building is skipped.
            if (!countOnlyMode)
                BuildLinks(loadSettings, settings);

            return settings;
        }

        /// <summary>
        /// Same validation and steps as the synchronous version. Only filter creation and link
        /// building are awaited, both with `ConfigureAwait(false)`.
        /// </summary>
        public static async ValueTask<Data.EntityLoadSettings> CreateLoadSettingsAsync(
            EntityLoadSettings loadSettings, Filter filter, ReferenceObject rootObject, MacroContext formulaContext, bool isSlave, CancellationToken token, 
            bool objectsOnly = false, ObjectIterator iterator = null, int offset = 0, int count = 0, bool countOnlyMode = false, bool onlyChildren = false)
        {
            if (loadSettings == null)
                throw new ArgumentNullException(nameof(loadSettings));

            var masterGroup = loadSettings.MasterGroup;

            if (masterGroup.ActivityStatus != GroupActivityStatus.Normal)
                throw new ReferenceIsNotActiveException(masterGroup.Name);

            if (!masterGroup.HasHierarchy)
                rootObject = null;
            else if (rootObject != null && rootObject.Reference.Id != masterGroup.Id)
                throw new InvalidOperationException(nameof(rootObject));

            var serverFilter = await FillFilters.CreateFullServerFilterAsync(loadSettings, filter, isSlave, token, rootObject, formulaContext, iterator).ConfigureAwait(false);
            var settings = CreateLoadSettings(loadSettings, serverFilter, rootObject, objectsOnly, iterator, offset, count, countOnlyMode, onlyChildren);
            if (!countOnlyMode)
                await BuildLinksAsync(loadSettings, settings, token).ConfigureAwait(false);

            return settings;
        }

        /// <summary>
        /// Collects the parameter ids to load: the set from `GetParametersForSettings` plus fixed
        /// negative ids chosen by the group's capabilities. Being a `HashSet`, adding an id that is
        /// already present has no effect.
        /// </summary>
        private static HashSet<int> FillParameters(EntityLoadSettings loadSettings)
        {
            var masterGroup = loadSettings.MasterGroup;
            var parameters = loadSettings.GetParametersForSettings();
            if (masterGroup.SupportsOrder)
                parameters.Add(-19);

            // This id is added only when hierarchy is loaded and the group's hierarchy type is
            // `Simple`.
            if (loadSettings.LoadHierarchy && masterGroup.HierarchyType == ReferenceHierarchyType.Simple)
                parameters.Add(-15);

            if (masterGroup.Guid == SystemParameterGroups.Files)
                FillFilesParameters(parameters, masterGroup);

            return parameters;
        }
        /// <summary>
        /// For the files group, two fixed ids are added, along with the ids of the name, path and
        /// file-server-id parameters, which are looked up in the group by field key.
        /// </summary>
        private static void FillFilesParameters(HashSet<int> parameters, ParameterGroup group)
        {
            parameters.Add(-5);
            parameters.Add(-20);
            parameters.Add(group[FileReferenceObject.FieldKeys.Name].Id);
            parameters.Add(group[FileReferenceObject.FieldKeys.Path].Id);
            parameters.Add(group[FileReferenceObject.FieldKeys.FileServerId].Id);
        }

        /// <summary>
        /// Builds settings with no root object, no paging and no iterator. When
        /// `UseConfigurationSettings` is set and `configurationSettings` is non-null,
        /// `ChangeAndHoldConfigurationSettings` is called, and the object it returns is disposed
        /// when the block exits. Otherwise the `using` gets null, which C# allows and simply skips
        /// disposing. The filter and links are built inside the block.
        /// </summary>
        public static Data.EntityLoadSettings CreateLoadSettings(
            EntityLoadSettings loadSettings, ConfigurationSettings configurationSettings, bool isSlave, Filter filter = null, bool? loadHierarchy = null)
        {
            using (loadSettings.UseConfigurationSettings && configurationSettings != null ? loadSettings.ChangeAndHoldConfigurationSettings(configurationSettings) : null)
            {
                var serverFilter = FillFilters.CreateFullServerFilter(loadSettings, filter, isSlave, null, null, null);
                var settings = CreateLoadSettings(loadSettings, serverFilter, null, false, null, 0, 0, false, false, loadHierarchy);
                BuildLinks(loadSettings, settings);
                return settings;
            }
        }
        /// <summary>
        /// Async counterpart of the overload above; the token is passed to filter creation and link
        /// building.
        /// </summary>
        public static async ValueTask<Data.EntityLoadSettings> CreateLoadSettingsAsync(
            EntityLoadSettings loadSettings, ConfigurationSettings configurationSettings, bool isSlave, Filter filter = null, bool? loadHierarchy = null,
            CancellationToken token = default)
        {
            using (loadSettings.UseConfigurationSettings && configurationSettings != null ? loadSettings.ChangeAndHoldConfigurationSettings(configurationSettings) : null)
            {
                var serverFilter = await FillFilters.CreateFullServerFilterAsync(loadSettings, filter, isSlave, token, null, null, null).ConfigureAwait(false);
                var settings = CreateLoadSettings(loadSettings, serverFilter, null, false, null, 0, 0, false, false, loadHierarchy);
                await BuildLinksAsync(loadSettings, settings, token).ConfigureAwait(false);
                return settings;
            }
        }

        /// <summary>
        /// Core overload used by every public path. It always produces a new server settings
        /// object, and the fields below are set on it after construction.
        /// </summary>
        public static Data.EntityLoadSettings CreateLoadSettings(
            EntityLoadSettings loadSettings, LoadSettingsFilter serverFilter, ReferenceObject rootObject = null, bool objectsOnly = false,
            ObjectIterator iterator = null, int offset = 0, int count = 0, bool countOnlyMode = false, bool onlyChildren = false, bool? loadHierarchy = null)
        {
            // An iterator implies objects-only loading, so callers need not set both.
            if (iterator != null)
                objectsOnly = true;

            var referenceGroup = loadSettings.ReferenceGroup;
            var deleted = loadSettings.GetDeletedLoadSettings();

            // Count-only mode sends null parameter and hierarchy-parameter sets, since only the
            // row count is wanted.
            var parameters = countOnlyMode ? null : FillParameters(loadSettings);
            var hierarchyParameters = countOnlyMode ? null : loadSettings.GetHierarchyParametersForSettings();

            // A null `loadHierarchy` falls back to `loadSettings.LoadHierarchy`. For example,
            // `true` forces hierarchy loading even when the settings say otherwise.
            Data.EntityLoadSettings settings = new Data.EntityLoadSettings(referenceGroup.Id, parameters, hierarchyParameters, offset, count,
                serverFilter, loadSettings.SelectionContext, deleted, loadHierarchy ?? loadSettings.LoadHierarchy);

            if (objectsOnly)
            {
                // Iterator mode is switched on only for `Complex` hierarchies. When an iterator is
                // given, its offset and count replace the `offset`/`count` arguments.
                settings.IteratorMode = referenceGroup.HierarchyType == ReferenceHierarchyType.Complex;
                if (iterator != null)
                {
                    settings.Offset = iterator.Offset;
                    settings.Count = iterator.Count;
                }
            }

            // Restricts the request to the root object's id.
            if (rootObject != null)
                settings.ObjectIds = new[] { rootObject.Id };

            // Level 1 limits the result to direct children.
            if (onlyChildren)
                settings.InheritanceLevel = 1;

            if (referenceGroup.HasHierarchy && loadSettings.OmitHasChildrenCheck)
                settings.Flags |= AdditionalFlags.OmitHasChildrenCheck;

            settings.OrderParameters = loadSettings.GetSortFields().Select(f => f.ToServerOrderParameter()).ToList();
            // When deleted objects are not loaded, one state is requested: `Prototype` in
            // prototype mode, else `Normal`. When they are loaded (`DeletedLoadSettings.Load`),
            // both `Normal` and `Prototype` are requested whatever the mode.
            settings.States = deleted != DeletedLoadSettings.Load ?
                new List<ReferenceDataObject.States>() { loadSettings.PrototypeMode ? ReferenceDataObject.States.Prototype : ReferenceDataObject.States.Normal } :
                new List<ReferenceDataObject.States>() { ReferenceDataObject.States.Normal , ReferenceDataObject.States.Prototype };

            // Private folders are added only outside prototype mode, and this includes the case
            // where deleted objects are loaded. For example, that case with private-folder support
            // gives three states.
            if (!loadSettings.PrototypeMode && referenceGroup.SupportsPrivateFolders)
                settings.States.Add(ReferenceDataObject.States.PrivateFolder);

            // The owner id comes from the root object when it has a non-zero private-folder owner.
            // Otherwise, including when there is no root object, the connected user's id is used.
            settings.PrivateFolderOwnerId =
                rootObject == null || rootObject._baseObject.ObjectInfo.PrivateFolderOwnerId == 0 ? 
                referenceGroup.Connection.ClientView.UserId :
                rootObject._baseObject.ObjectInfo.PrivateFolderOwnerId;

            // The nomenclature group gets extra filters that depend on the root object, applied
            // last to the finished settings.
            if (referenceGroup.Guid == SystemParameterGroups.Nomenclature)
                FillFilters.SetNomenclatureFilters(settings, rootObject);

            return settings;
        }

        /// <summary>
        /// First attaches to-one links to the settings; if none are kept, no
        /// `LinksConfigurationSettings` dictionary is assigned. Otherwise, for relation links using
        /// configuration settings whose slave group is a reference supporting them, the link's
        /// configuration is converted into a filter keyed by the link group id.
        /// </summary>
        private static void BuildLinks(EntityLoadSettings loadSettings, Data.EntityLoadSettings settings)
        {
            var links1 = BuildLinks(loadSettings, (Data.IEntityLinkLoadSettings)settings);
            if (links1 == null)
                return;

            var linksFilter = settings.LinksConfigurationSettings = new Dictionary<int, LoadSettingsFilter>();

            foreach (var link in links1.Where(r => r.Type == LoadSettingsType.Relation && r.UseConfigurationSettings))
            {
                var f = link.LinkGroup.SlaveGroup;
                if (f != null && f.IsReference && f.SupportsConfigurationSettings && link.ConfigurationSettings != null)
                    linksFilter[link.LinkGroup.Id] = link.ConfigurationSettings.ToLoadSettingsFilter(f, link.LinkGroup);
            }

            // Groups referenced by the filter terms also get configuration filters. Ids are
            // collected into a set so each group is handled once, and groups already covered by a
            // link entry are skipped.
            if (settings.Filter == null)
                return;

            var refCatalog = loadSettings.Connection.ReferenceCatalog;
            List<ReferenceInfo> allReferences = null;
            var references = new HashSet<int>();
            foreach (var term in settings.Filter.Terms.GetTerms())
                references.AddRange(term.GetGroups());

            foreach (var groupId in references)
            {
                if (linksFilter.ContainsKey(groupId))
                    continue;

                // A group id not found directly is matched against references by
                // `HierarchyGroupId`, so hierarchy-table groups resolve to their reference. The
                // full reference list is fetched at most once per call and reused across the loop.
                var ri = refCatalog.Find(groupId) ?? (allReferences ?? (allReferences = refCatalog.GetReferences())).FirstOrDefault(i => i.HierarchyGroupId == groupId);
                var parameterGroup = ri?.Description;

                // Groups without configuration support are skipped, and so is the master group
                // itself, since its own filter already carries its configuration.
                if (parameterGroup?.SupportsConfigurationSettings != true || parameterGroup.Id == loadSettings.MasterGroup.Id)
                    continue;

                // The master's configuration settings are applied to the referenced group when the
                // master supports them and has them. Otherwise the referenced group's configurator
                // defaults are used, if it has a configurator.
                if (loadSettings.MasterGroup.SupportsConfigurationSettings && loadSettings.ConfigurationSettings != null)
                    linksFilter[groupId] = loadSettings.ConfigurationSettings.ToLoadSettingsFilter(parameterGroup, null);
                else if (parameterGroup?.Configurator != null)
                    linksFilter[groupId] = parameterGroup.Configurator.GetDefaultConfigurationSettings().ToLoadSettingsFilter(parameterGroup, null);
            }
        }
        /// <summary>
        /// Mirrors the synchronous version, but the group description comes from
        /// `GetDescriptionAsync` and every filter conversion is awaited with the token.
        /// </summary>
        private static async ValueTask BuildLinksAsync(EntityLoadSettings loadSettings, Data.EntityLoadSettings settings, CancellationToken token)
        {
            var links1 = BuildLinks(loadSettings, (Data.IEntityLinkLoadSettings)settings);
            if (links1 == null)
                return;

            var links = settings.LinksConfigurationSettings = new Dictionary<int, LoadSettingsFilter>();

            foreach (var link in links1.Where(r => r.Type == LoadSettingsType.Relation && r.UseConfigurationSettings))
            {
                var f = link.LinkGroup.SlaveGroup;
                if (f != null && f.IsReference && f.SupportsConfigurationSettings && link.ConfigurationSettings != null)
                    links[link.LinkGroup.Id] = await link.ConfigurationSettings.ToLoadSettingsFilterAsync(f, link.LinkGroup, token).ConfigureAwait(false);
            }

            if (settings.Filter == null)
                return;

            var refCatalog = loadSettings.Connection.ReferenceCatalog;
            List<ReferenceInfo> allReferences = null;
            var references = new HashSet<int>();
            foreach (var term in settings.Filter.Terms.GetTerms())
                references.AddRange(term.GetGroups());

            foreach (var groupId in references)
            {
                if (links.ContainsKey(groupId))
                    continue;

                var ri = refCatalog.Find(groupId) ?? (allReferences ?? (allReferences = refCatalog.GetReferences())).FirstOrDefault(i => i.HierarchyGroupId == groupId);
                
                var parameterGroup = ri != null ? await ri.GetDescriptionAsync(token).ConfigureAwait(false) : null;

                if (parameterGroup?.SupportsConfigurationSettings != true || parameterGroup.Id == loadSettings.MasterGroup.Id)
                    continue;

                if (loadSettings.MasterGroup.SupportsConfigurationSettings && loadSettings.ConfigurationSettings != null)
                    links[groupId] = await loadSettings.ConfigurationSettings.ToLoadSettingsFilterAsync(parameterGroup, null, token).ConfigureAwait(false);
                else if (parameterGroup?.Configurator != null)
                    links[groupId] = await parameterGroup.Configurator.GetDefaultConfigurationSettings()
                        .ToLoadSettingsFilterAsync(parameterGroup, null, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Keeps only to-one links, and drops links that load recursively into a hierarchical slave
        /// group. It returns null without touching `settings.Links` when nothing is kept. Otherwise
        /// it assigns the server link list and returns the kept client links in the same order,
        /// which the callers then scan for configuration settings.
        /// </summary>
        private static List<EntityLinkLoadSettings> BuildLinks(EntityLoadSettings loadSettings, Data.IEntityLinkLoadSettings settings)
        {
            var links = loadSettings.GetLinks();
            if (links == null)
                return null;

            var serverLinks = new List<Data.EntityLinkLoadSettings>(links.Count);
            var links1 = new List<EntityLinkLoadSettings>(links.Count);

            foreach (var l in links)
            {
                if (!l.LinkGroup.IsLinkToOne)
                    continue;

                // A slave group of null counts as non-hierarchical here, so the link is kept.
                if (l.HierarchyDirection != RelationLoadSettings.RecursiveLoadDirection.Disabled && (l.LinkGroup.SlaveGroup?.HasHierarchy ?? false))
                    continue;

                BuildLinks(l, serverLinks);
                links1.Add(l);
            }

            if (serverLinks.Count == 0)
                return null;

            settings.Links = serverLinks;

            return links1;
        }

        /// <summary>
        /// Creates one server link for the link group with the link's filled parameters. Nested
        /// links of that link are then built into it recursively before it is appended.
        /// </summary>
        private static void BuildLinks(EntityLinkLoadSettings linkSettings, List<Data.EntityLinkLoadSettings> links)
        {
            Data.EntityLinkLoadSettings link;
            {
                link = new Data.EntityLinkLoadSettings(linkSettings.LinkGroup.Id, FillParameters(linkSettings));
                BuildLinks(linkSettings, link);
            }
            links.Add(link);
        }

        /// <summary>
        /// Reuses already built settings to load specific objects: a temporary id filter is turned
        /// into a full server filter and the settings are cloned with it. The temporary filter is
        /// disposed when the block exits.
        /// </summary>
        public static Data.EntityLoadSettings CreateSettings(
            EntityLoadSettings loadSettings, Data.EntityLoadSettings settings, IReadOnlyCollection<int> objectIds, bool isSlave, bool loadHierarchy = true)
        {
            using (Filter filter = CreateObjectIdsFilter(loadSettings, objectIds))
            {
                var serverFilter = FillFilters.CreateFullServerFilter(loadSettings, filter, isSlave, null, null, null);
                return settings.CloneForLoadSpecificObjects(serverFilter, loadHierarchy);
            }
        }
        /// <summary>
        /// Async counterpart of `CreateSettings`; only the server filter creation is awaited.
        /// </summary>
        public static async ValueTask<Data.EntityLoadSettings> CreateSettingsAsync(
            EntityLoadSettings loadSettings, Data.EntityLoadSettings settings, IReadOnlyCollection<int> objectIds, bool isSlave, CancellationToken token, bool loadHierarchy = true)
        {
            using (Filter filter = CreateObjectIdsFilter(loadSettings, objectIds))
            {
                var serverFilter = await FillFilters.CreateFullServerFilterAsync(loadSettings, filter, isSlave, token, null, null, null).ConfigureAwait(false);
                return settings.CloneForLoadSpecificObjects(serverFilter, loadHierarchy);
            }
        }

        /// <summary>
        /// Builds a filter on the group's object-id system parameter that matches any of the given
        /// ids. The caller owns the returned filter and must dispose it.
        /// </summary>
        private static Filter CreateObjectIdsFilter(EntityLoadSettings loadSettings, IReadOnlyCollection<int> objectIds)
        {
            var parameterGroup = loadSettings.ReferenceGroup;
            Filter filter = new Filter(parameterGroup);
            {
                ParameterInfo idParameter = parameterGroup.Parameters.Find(SystemParameterType.ObjectId);
                filter.Terms.AddTerm(idParameter, ComparisonOperator.IsOneOf, objectIds);
                return filter;
            }
        }
    }

    internal static class FillTables
    {
        /// <summary>
        /// Collects entity tables named `entityTableName` from every part. When the set's group is
        /// a hierarchy table, its master group is used for the mapping. Parts without the table are
        /// skipped. For example, parts with 10 rows, 5 rows and no table give two mappings and a
        /// result of 15.
        /// </summary>
        public static int Objects(
            EntitySet entitySet,
            List<DynamicDataSet> parts,
            string entityTableName, List<EntityMapping> entityTables)
        {
            int rowCount = 0;
            var group = entitySet.ParameterGroup;
            if (group.IsHierarchyTable)
                group = group.MasterGroup;

            foreach (var part in parts)
            {
                var dataTable = part.Find(entityTableName);
                if (dataTable != null)
                {
                    var map = EntityMapping.Create(entitySet, group, dataTable);
                    entityTables.Add(map);

                    rowCount += dataTable.RowCount;
                }
            }

            return rowCount;
        }

        /// <summary>
        /// Counterpart of `Objects` for hierarchy tables. A group that is not itself a hierarchy
        /// table is replaced by its hierarchy group, and each found table is mapped through
        /// `HierarchyEntityMapping.Get`. The returned count is the total rows across the parts that
        /// have the table.
        /// </summary>
        public static int Hierarchy(
            EntitySet entitySet,
            List<DynamicDataSet> parts,
            string hierarchyEntityTableName, List<HierarchyEntityMapping> hierarchyEntityTables)
        {
            int rowCount = 0;
            var group = entitySet.ParameterGroup;
            if (!group.IsHierarchyTable)
                group = group.HierarchyGroup;

            foreach (var part in parts)
            {
                var dataTable = part.Find(hierarchyEntityTableName);
                if (dataTable != null)
                {
                    var map = HierarchyEntityMapping.Get(entitySet, group, dataTable);
                    hierarchyEntityTables.Add(map);

                    rowCount += dataTable.RowCount;
                }
            }

            return rowCount;
        }
    }
}
