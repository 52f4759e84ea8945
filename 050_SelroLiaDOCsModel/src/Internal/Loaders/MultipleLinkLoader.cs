/*
 * Loads, in one server request, the objects linked to a batch of master objects through a single
 * link relation, and hands them to each master's link. FillObjectCollections first maps each
 * master Id to holders for that master's links. The Load methods then build load settings with
 * flags and an AND-merged access, relation and configuration filter. They read the reply through
 * the nested Converter, which sets the link table and any complex-hierarchy rows aside, and match
 * objects to masters through a LinkMapping. Without a static reference, copies of the objects go
 * into each link's loader; with one, only object keys are set on the links and objects come from
 * that reference. Every synchronous load or count method has an async twin that follows the same
 * steps.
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
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using static SelroLia.DOCs.Model.References.Links.RelationTree;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.RPC.Client;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using Filter = SelroLia.DOCs.Model.Search.Filter;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using Strings = SelroLia.DOCs.Resources.Strings;
using LinkInfo = SelroLia.DOCs.Model.References.Links.LinkInfo;
using LogicalOperator = SelroLia.DOCs.Model.Search.LogicalOperator;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
	using Macros = SelroLia.DOCs.Model.Macros;
    /// <summary>
    /// Per-master link state lives in the inherited ObjectCollections dictionary, keyed by master
    /// Id, with a list of RelationObjects per master; the fill and set methods below all read or
    /// write that map.
    /// </summary>
    class MultipleLinkLoader : MultipleRelationLoader
    {
        #region Fields

        /// <summary>
        /// Macro context used to validate filters and turn them into load-settings filters; it may
        /// be null, in which case GetFilterContext builds a context for the slave group instead.
        /// </summary>
        private readonly Model.Macros.MacroContext _filterContext;

        #endregion

        #region Constructors

        /// <summary>
        /// Passes roots, relation, masters and path to the base constructor, which takes the
        /// relation before the masters; the filter context is kept for later filter validation.
        /// </summary>
        public MultipleLinkLoader(IEnumerable<ReferenceObject> rootObjects, IEnumerable<DesktopObject> masterObjects, ParameterGroup link, List<int> pathToRoot, Model.Macros.MacroContext filterContext)
            : base(rootObjects, link, masterObjects, pathToRoot)
        {
            _filterContext = filterContext;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Overridden to false here, and the nested Converter does the same.
        /// </summary>
        protected override bool LoadRelations
        {
            get { return false; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Fills ObjectCollections from the current master links; it has to run before
        /// FillObjectCollection, FillHierarchyLinkCollection or SetObjectsInLoader, since those
        /// only see masters present in the map.
        /// </summary>
        private void FillObjectCollections()
        {
            // A non-empty map is taken as already filled, so repeated Load calls reuse the same
            // holders and do not add a second holder per link.
            if (ObjectCollections.Count != 0)
                return;

            foreach (DesktopObject masterObject in MasterObjects)
            {
                LinkInfo link;
                // Links to a hierarchy table are looked up with the complex-hierarchy finders; all
                // other links use the plain to-one or to-many finders, chosen by IsLinkToOne.
                if (Relation.SlaveGroup.IsHierarchyTable)
                {
                    link = Relation.IsLinkToOne ? masterObject.Links.FindToOneToComplexHierarchyLink(Relation) : masterObject.Links.FindToManyToComplexHierarchyLink(Relation);
                }
                else
                {
                    link = Relation.IsLinkToOne ? masterObject.Links.FindToOneLink(Relation) : masterObject.Links.FindToManyRelation(Relation);
                }

                // A master without this link gets no entry at all, so later lookups by its Id fail
                // and its rows in the link table are ignored.
                if (link == null)
                    continue;

                List<RelationObjects> objectCollection;
                // The list is created on first sight of an Id; if MasterObjects held two objects
                // with Id 5, key 5 would get two holders and both would later receive the loaded
                // objects.
                if (!ObjectCollections.TryGetValue(masterObject.Id, out objectCollection))
                    ObjectCollections.Add(masterObject.Id, objectCollection = new List<RelationObjects>());

                objectCollection.Add(new RelationObjects(link));
            }
        }

        /// <summary>
        /// Keeps only reference objects, each counted once, grouped by class, and drops any class
        /// whose relations do not include this loader's relation.
        /// </summary>
        protected sealed override IEnumerable<IGrouping<ClassObject, ReferenceObject>> GetMasterObjectGroups()
        {
            return MasterObjects.OfType<ReferenceObject>().Distinct().GroupBy(obj => obj.Class).Where(g => g.Key.GetRelations().Contains(Relation));
        }

        /// <summary>
        /// No base filter is supplied; filtering is built inside the Load methods instead.
        /// </summary>
        protected override LoadSettingsFilter GetFilter(LoadSettings loadSettings)
        {
            return null;
        }

        /// <summary>
        /// The default ValueTask completes at once with a null result, matching the synchronous
        /// GetFilter.
        /// </summary>
        protected override ValueTask<LoadSettingsFilter> GetFilterAsync(LoadSettings loadSettings, CancellationToken token)
        {
            return new ValueTask<LoadSettingsFilter>();
        }

        private Model.Macros.MacroContext GetFilterContext()
        {
            // Falls back to a fresh context over the slave group when no context was given to the
            // constructor.
            return _filterContext ?? new Macros.MacroContext(Relation.SlaveGroup);
        }

        /// <summary>
        /// Combines two filters with AND while tolerating nulls: filter null and relationFilter F
        /// gives F; A and B gives Merge(A, B, And); a null relationFilter leaves filter unchanged.
        /// </summary>
        private static void MergeFilter(ref Filter filter, Filter relationFilter)
        {
            if (filter is null)
                filter = relationFilter;
            else if (relationFilter is not null)
                filter = SelroLia.DOCs.Model.Search.Filter.Merge(filter, relationFilter, LogicalOperator.And);
        }

        /// <summary>
        /// Asks the server how many objects are linked to the masters, without loading them.
        /// </summary>
        public override int GetCount(LoadSettings loadSettings)
        {
            // Null request parameters mean there is nothing to ask about, so 0 is returned without
            // any server call.
            var parameters = GetOptimizeRequestParameters();
            if (parameters is null)
                return 0;

            var settings = CreateLoadSettingsCore(loadSettings);

            // Counts against the slave group Id, passing false in the position where the hierarchy
            // loads pass their hierarchy flag.
            return Object.Reference.Connection.Server.GetLinkedObjectsCount(Relation.SlaveGroup.Id, false, settings, parameters.MasterIds, parameters.PathToRoot);
        }

        /// <summary>
        /// Async form of GetCount with the same early return of 0 when there are no request
        /// parameters.
        /// </summary>
        public override async ValueTask<int> GetCountAsync(LoadSettings loadSettings, CancellationToken token = default(CancellationToken))
        {
            var parameters = GetOptimizeRequestParameters();
            if (parameters is null)
                return 0;

            var settings = await CreateLoadSettingsCoreAsync(loadSettings, token).ConfigureAwait(false);

            return await Object.Reference.Connection.Server.GetLinkedObjectsCountAsync(Relation.SlaveGroup.Id, false, settings, parameters.MasterIds, parameters.PathToRoot, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Загружаем связи и сохраняем в соответствующее время
        /// Разбор в зависимости от первичности master и slave, поиск или создание нужных таблиц и т.д.
        /// Для каждого master-объекта вызывается SetObjects в соответствующей ссылке
        /// Перебираем все загруженные master объекты - составляем Dictionary master.Id => link'и для этого master'а,
        ///  далее по каждой мастер-ссылке находим их master'а и успешно устанавливаем в ссылки для них объекты (функционал для чтения загружаемый в ConvertSlaveObject из MultipleLinkLoader-Converter)
        /// </summary>
        private List<ReferenceObject> FillObjectCollection(LinkMapping table, List<ReferenceObject> loadedObjects)
        {
            // Maps each slave object Id to its link rows, so every row tells which master that
            // object belongs to; the loaded count is passed to ConvertLinksToMapBySlave as well.
            var linkMap = table.ConvertLinksToMapBySlave(loadedObjects.Count);

            var resultLoadedObjects = new List<ReferenceObject>(loadedObjects.Count);
            foreach (ReferenceObject loadedObject in loadedObjects)
            {
                // Objects with no row in the link table belong to no master here and are left out
                // of both the holders and the result.
                if (!linkMap.TryGetValue(loadedObject.Id, out List<Link> masterLinks))
                    continue;

                bool addedToResult = false;

                foreach (var link in masterLinks)
                {
                    // A row whose master has no holder in ObjectCollections is skipped; such
                    // masters had no link of this relation when the map was filled.
                    if (!ObjectCollections.TryGetValue(link.MasterObjectId, out List<RelationObjects> linksOfMaster))
                        continue;

                    foreach (var linkInfo in linksOfMaster)
                    {
                        // The holder's link can mark the object as removed, and then that link
                        // gets no copy of it.
                        if (linkInfo.LinkInfo.IsObjectRemoved(loadedObject))
                            continue;

                        // Every master link gets its own copy bound to that link's reference. One
                        // loaded object shared by 3 masters therefore yields 3 copies, and only the
                        // first goes into the result, so result Ids stay unique.
                        var copiedObject = loadedObject.CopyTo(linkInfo.RelationReference);
                        linkInfo.Objects.Add(copiedObject);
                        if (!addedToResult)
                        {
                            resultLoadedObjects.Add(copiedObject);
                            addedToResult = true;
                        }
                    }
                }
            }

            return resultLoadedObjects;
        }

        /// <summary>
        /// Distributes loaded hierarchy links to the holders of their masters; a link is kept in
        /// the result only if the link table has a row for its Id.
        /// </summary>
        private List<ComplexHierarchyLink> FillHierarchyLinkCollection(LinkMapping table, List<ComplexHierarchyLink> linkedLinks)
        {
            var linkMap = table.ConvertLinksToMapBySlave(linkedLinks.Count);

            // Capacity comes from the link table's row count, the most links that can match.
            var resultLinks = new List<ComplexHierarchyLink>(table.RowCount);
            foreach (var link in linkedLinks)
            {
                if (!linkMap.TryGetValue(link.Id, out List<Link> masterLinks))
                    continue;

                // The link is added to the result once, before the master loop, so the result
                // holds each matched link once however many masters share it.
                resultLinks.Add(link);

                foreach (var linkId in masterLinks)
                {
                    if (!ObjectCollections.TryGetValue(linkId.MasterObjectId, out List<RelationObjects> linksOfMaster))
                        continue;

                    foreach (var info in linksOfMaster)
                    {
                        // Every holder of that master receives the same link instance; unlike
                        // FillObjectCollection, no copy is made.
                        info.Links.Add(link);
                    }
                }
            }

            return resultLinks;
        }

        /// <summary>
        /// Pushes what the holders collected into the links' loaders; which loader type is cast to
        /// depends on whether the slave group is a hierarchy table.
        /// </summary>
        private void SetObjectsInLoader(bool isPartialLoad, DynamicDataTable linkDataTable)
        {
            if (Relation.SlaveGroup.IsHierarchyTable)
            {
                var records = ObjectCollections.Values.SelectMany(list => list);
                foreach (var record in records)
                {
                    // Links with unsaved changes are skipped, so their current contents stay as
                    // they are.
                    if (record.LinkInfo.IsChanged)
                        continue;

                    ((LinkToComplexHierarchyLoader) record.RelationReference.Objects._loader).SetLinks(record.Links);
                }
            }
            else
            {
                var records = ObjectCollections.Values.SelectMany(list => list);
                foreach (var record in records)
                {
                    if (record.LinkInfo.IsChanged)
                        continue;

                    // A holder that collected no objects gets empty keys instead of a SetObjects
                    // call; the partial-load flag is passed through with them.
                    if (record.IsEmptyObjects)
                    {
                        if (record.LinkInfo is OneToOneLink oneToOneLink)
                            oneToOneLink.SetEmptyObjectKey(isPartialLoad);
                        else if (record.LinkInfo is OneToManyLink oneToManyLink)
                            oneToManyLink.SetEmptyObjectKeys(isPartialLoad);
                        else
                            throw new NotSupportedException();
                    }
                    else
                    {
                        // Old keys are cleared before the new objects are set, so keys from an
                        // earlier load cannot remain beside the new objects.
                        record.LinkInfo.ClearKeys();
                        LinkLoader loader = (LinkLoader) record.RelationReference.Objects._loader;

                        // To-many links get the link table as context before their loader receives
                        // the objects.
                        if (record.LinkInfo is OneToManyLink links)
                            links.SetContext(linkDataTable);

                        loader.SetObjects(record.Objects, isPartialLoad);
                    }

                }
            }
        }

        /// <summary>
        /// Loads the objects for all masters and fills their links, returning the loaded objects;
        /// without a static reference these are the first copy of each object, with one they are
        /// the cached objects found by key.
        /// </summary>
        public List<ReferenceObject> Load(LoadSettings loadSettings, bool loadPrototypes)
        {
            // A slave group with no reference info has nothing to load, so an empty list is
            // returned.
            if (!(Relation.SlaveGroup.ReferenceInfo is not null))
                return new List<ReferenceObject>();

            var parameters = GetOptimizeRequestParameters();
            if (parameters is null)
                return new List<ReferenceObject>();

            List<ReferenceObject> result = null;
            // The holder map must exist before the reply is matched to masters, so it is filled
            // ahead of the request.
            FillObjectCollections();

            var relationLoadSettings = loadSettings as RelationLoadSettings;
            var useStaticReference = relationLoadSettings?.StaticReference is not null;

            var settings = CreateLoadSettingsCore(loadSettings, loadPrototypes);

            // With a static reference, when full loading is forbidden or its cache already has
            // objects, the server is asked not to send objects, only link rows; CheckVersion is
            // added on request so the cached copies can be checked.
            if (useStaticReference && (relationLoadSettings.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.ForbidFullLoading) || relationLoadSettings.StaticReference.Cache.HasLoadedObject))
            {
                settings.Flags |= AdditionalFlags.NotLoadObjects;

                if (relationLoadSettings.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.CheckVersion))
                    settings.Flags |= AdditionalFlags.CheckVersion;
            }

            // System and administrator connections load without the slave group's access filter.
            Filter filter = Object.Reference.Connection.IsSystem || Object.Reference.Connection.IsAdministrator ? null : Relation.SlaveGroup.GetAccessFilter();

            var isPartialLoad = relationLoadSettings?.Filter is not null;
            // The relation filter is merged only when there is an access filter or a partial load;
            // a partial load is exactly the case where the relation settings carry a filter.
            if (relationLoadSettings is not null && (filter is not null || isPartialLoad))
                MergeFilter(ref filter, relationLoadSettings.Filter);

            if (filter is not null)
            {
                Macros.MacroContext filterContext = GetFilterContext();
                // The merged filter is validated against the macro context before it is turned
                // into the form sent in the settings.
                filter.Validate(filterContext);

                settings.Filter = filter.ToLoadSettingsFilter(filterContext);
            }

            // The static reference is reused when given, so results land in its cache; otherwise a
            // fresh reference of the slave group is created.
            var reference = useStaticReference ? relationLoadSettings.StaticReference : Relation.SlaveGroup.ReferenceInfo.CreateReference();

            using (var converter = new Converter(reference.Root, loadSettings))
            using (var reader = reference.Connection.Server.GetLinkedObjects(reference.Id, false, settings, parameters.MasterIds, parameters.PathToRoot))
            {
                // Read returns the number of parts taken from the reply; the converter stores the
                // link table apart and converts the other parts into objects.
                var partCount = converter.Read(reader);
                var dataTable = converter.LinksTable;
                // No link table, or one with no rows, means no master has linked objects, and the
                // else branch clears the links.
                if (dataTable is not null && dataTable.RowCount > 0)
                {
                    LinkMapping table = new LinkMapping(dataTable);
                    // Objects are taken from the converter only when more than one part was read;
                    // with a single part only link rows came back.
                    if (partCount > 1)
                    {
                        List<ReferenceObject> dependentObjects = converter.GetObjects();

                        if (!useStaticReference)
                            result = FillObjectCollection(table, dependentObjects);
                    }

                    // On the static route the objects are looked up by the linked keys in the
                    // reference, which splits them into actual objects and obsolete ones.
                    if (useStaticReference)
                    {
                        var (actualObjects, obsoleteObjects) = reference.CheckActualAndFindWithCached(table.GetLinkedObjectKeys(), loadSettings);

                        result = actualObjects;

                        // Obsolete cached objects get their parameters reloaded, so the returned
                        // list does not hold stale values.
                        if (obsoleteObjects.Count > 0)
                            RelationTree.LoadParameters(obsoleteObjects, loadSettings);

                        // On the static route the links get object keys, not object copies; the Id
                        // map this returns is not used here.
                        SetLinkedObjectsForStaticReference(table, reference, isPartialLoad, parameters.MasterIds);
                    }
                    else
                    {
                        SetObjectsInLoader(isPartialLoad, converter.LinksTable);
                    }
                }
                else
                {
                    // Reached for an empty reply on either route; links without unsaved changes
                    // get empty keys, so an earlier result is not kept.
                    SetEmptyLinkedObjectsForStaticReference(isPartialLoad);
                }

                // Null means no objects were matched, for example when only link rows were read,
                // and the caller gets an empty list.
                return result ?? new List<ReferenceObject>();
            }
        }

        /// <summary>
        /// Async twin of the Load above; the steps and branches are the same, with the access
        /// filter, settings, request, reading and cache lookup awaited.
        /// </summary>
        public async ValueTask<List<ReferenceObject>> LoadAsync(LoadSettings loadSettings, bool loadPrototypes, CancellationToken token)
        {
            if (!(Relation.SlaveGroup.ReferenceInfo is not null))
                return new List<ReferenceObject>();

            var parameters = GetOptimizeRequestParameters();
            if (parameters is null)
                return new List<ReferenceObject>();

            List<ReferenceObject> result = null;
            FillObjectCollections();

            var relationLoadSettings = loadSettings as RelationLoadSettings;
            var useStaticReference = relationLoadSettings?.StaticReference is not null;

            // The settings are built with the same flags as in the synchronous path, then adjusted
            // for the static reference below.
            var settings = await CreateLoadSettingsCoreAsync(loadSettings, token, loadPrototypes).ConfigureAwait(false);

            if (useStaticReference && (relationLoadSettings.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.ForbidFullLoading) || relationLoadSettings.StaticReference.Cache.HasLoadedObject))
            {
                settings.Flags |= AdditionalFlags.NotLoadObjects;

                if (relationLoadSettings.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.CheckVersion))
                    settings.Flags |= AdditionalFlags.CheckVersion;
            }

            var filter = Object.Reference.Connection.IsSystem || Object.Reference.Connection.IsAdministrator ? null : await Relation.SlaveGroup.GetAccessFilterAsync(token).ConfigureAwait(false);

            var isPartialLoad = relationLoadSettings?.Filter is not null;
            if (relationLoadSettings is not null && (filter is not null || isPartialLoad))
                MergeFilter(ref filter, relationLoadSettings.Filter);

            if (filter is not null)
            {
                Macros.MacroContext filterContext = GetFilterContext();
                filter.Validate(filterContext);

                settings.Filter = filter.ToLoadSettingsFilter(filterContext);
            }

            var reference = useStaticReference ? relationLoadSettings.StaticReference : Relation.SlaveGroup.ReferenceInfo.CreateReference();

            // The token goes to the converter too, so hierarchy conversion can stop early when
            // cancelled.
            using (var converter = new Converter(reference.Root, loadSettings, token: token))
            using (var reader = await reference.Connection.Server.GetLinkedObjectsAsync(reference.Id, false, settings, parameters.MasterIds, parameters.PathToRoot, token).ConfigureAwait(false))
            {
                var partCount = await converter.ReadAsync(reader).ConfigureAwait(false);
                var dataTable = converter.LinksTable;
                if (dataTable is not null && dataTable.RowCount > 0)
                {
                    var table = new LinkMapping(dataTable);
                    if (partCount > 1)
                    {
                        List<ReferenceObject> dependentObjects = converter.GetObjects();

                        if (!useStaticReference)
                            result = FillObjectCollection(table, dependentObjects);
                    }

                    if (useStaticReference)
                    {
                        var (actualObjects, obsoleteObjects) = await reference.CheckActualAndFindWithCachedAsync(table.GetLinkedObjectKeys(), loadSettings, token).ConfigureAwait(false);

                        result = actualObjects;

                        if (obsoleteObjects.Count > 0)
                            await RelationTree.LoadParametersAsync(obsoleteObjects, loadSettings, token).ConfigureAwait(false);

                        SetLinkedObjectsForStaticReference(table, reference, isPartialLoad, parameters.MasterIds);
                    }
                    else
                    {
                        SetObjectsInLoader(isPartialLoad, converter.LinksTable);
                    }
                }
                else
                {
                    SetEmptyLinkedObjectsForStaticReference(isPartialLoad);
                }

                return result ?? new List<ReferenceObject>();
            }
        }

        /// <summary>
        /// RelationTree form of Load: it fills the given relation with objects, hierarchy links
        /// and, for a static reference, an Id map, and fills the master links only when
        /// setObjectsInLinks is true.
        /// </summary>
        public void Load(LoadSettings loadSettings, RelationTree.Relation relation, bool setObjectsInLinks, bool hierarchy = false)
        {
            // PrepareLoad resolves the reference and request parameters; false means there is
            // nothing to load and the relation is left untouched.
            if (!PrepareLoad(loadSettings, relation, setObjectsInLinks,
                out var hierarchyLoading, out var reference, out var relationLoadSettings, out var parameters, out var useStaticReference))
            {
                return;
            }

            var settings = CreateLoadSettingsCore(loadSettings);
            // FillSettings sees hierarchyLoading as PrepareLoad set it, before the hierarchy
            // argument can raise it below.
            FillSettings(settings, relationLoadSettings, useStaticReference, hierarchyLoading, hierarchy);

            Filter filter = null;

            // Outside system and administrator connections, the reference group's access filter
            // and the reference's preset filter are both ANDed in.
            if (!reference.Connection.IsSystem && !Object.Reference.Connection.IsAdministrator)
            {
                var referenceFilter = reference.ParameterGroup.GetAccessFilter();
                MergeFilter(ref filter, referenceFilter);

                var presetFilter = reference.GetAccessFilterInternal();
                MergeFilter(ref filter, presetFilter);
            }

            var isPartialLoad = relationLoadSettings?.Filter is not null;
            // Adds the relation's own filter and writes the combined filter into settings, but
            // only when a filter exists already or the load is partial.
            AppendRelationFilter(settings, ref filter, relation, isPartialLoad);

            // Configuration-settings filters are applied after the access and relation filters,
            // since they combine with settings.Filter as it stands.
            TryApplyConfigurationSettings(loadSettings, reference, hierarchyLoading, settings);

            // Hierarchy rows are read when either the caller asks for a hierarchy load or the
            // relation settings set LoadHierarchy.
            using (Converter converter = new Converter(reference.Root, loadSettings, loadHierarchy: hierarchy || settings.LoadHierarchy))
            using (var reader = reference.Connection.Server.GetLinkedObjects(reference.Id, hierarchy, settings, parameters.MasterIds, parameters.PathToRoot))
            {
                var partCount = converter.Read(reader);

                var dataTable = converter.LinksTable;
                if (dataTable is not null && dataTable.RowCount > 0)
                {
                    var table = new LinkMapping(dataTable);

                    List<ReferenceObject> loadedObjects = null;
                    List<ComplexHierarchyLink> linkedLinks = null;

                    // With one part only link rows came back, so both lists stay null until
                    // hierarchy loading may fill them.
                    if (partCount > 1)
                    {
                        loadedObjects = converter.GetObjects();
                        linkedLinks = converter.GetHierarchyLinks();
                    }

                    // A hierarchy request makes the rest of this load behave as hierarchy loading
                    // even when the master group is not a hierarchy table.
                    if (hierarchy)
                        hierarchyLoading = true;

                    if (hierarchyLoading)
                    {
                        /*
                           Подгружаем для иерархических связей объекты, которые могли отсутствовать в таблице с прототипами и быть привязаны к связанным объектам,
                           например: имеем иерархическую группу "Файлы", где есть типы объектов "Файл" и "Папка", объект иерархической ссылки "Папка1" является новым объектом.
                           В таком случае прототипа объекта "Папка1" не будет в таблице прототипов и при привязке к ней объектов "Файл" из ветви "Файлы", объект "Папка1" будет
                           загружен в ComplexHierarchyConverter из-за его отсутствия, что может привести к возникновению зацикленности.
                        */

                        var objectsToLoad = LoadHierarchyLinks(reference, loadSettings, settings, parameters, loadedObjects, linkedLinks, table);
                        loadedObjects = objectsToLoad.Item1;
                        linkedLinks = objectsToLoad.Item2;
                    }

                    // Fills holders and the relation only on the non-static route with
                    // setObjectsInLinks; hierarchy loading fills link holders, otherwise object
                    // holders plus relation objects.
                    FillCollection(partCount, hierarchyLoading, setObjectsInLinks, useStaticReference, ref loadedObjects, ref linkedLinks, table, relation);

                    if (useStaticReference)
                    {
                        // On the static route with no objects in hand and no LinkInfo on the
                        // reference, objects are looked up by the linked keys instead.
                        if (reference.LinkInfo is null && loadedObjects.IsNullOrEmpty())
                        {
                            // When full loading is forbidden, the lookup uses the reference's own
                            // load settings in place of those passed in.
                            if (relationLoadSettings.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.ForbidFullLoading))
                                loadSettings = reference.LoadSettings;

                            var (actualObjects, obsoleteObjects) = reference.CheckActualAndFindWithCached(table.GetLinkedObjectKeys(), loadSettings);

                            loadedObjects = actualObjects;

                            if (obsoleteObjects.Count > 0)
                                RelationTree.LoadParameters(obsoleteObjects, loadSettings);
                        }

                        // The reference goes in only when it has no LinkInfo; otherwise null is
                        // passed and the links only get keys.
                        var idMap = SetLinkedObjectsForStaticReference(table, (reference.LinkInfo is null) ? reference : null, isPartialLoad, parameters.MasterIds);
                        // The master-to-keys map is wrapped for the relation, so it knows which
                        // objects each master links to.
                        relation.IdMap = new IdLinkMap(idMap);
                    }
                    else if (setObjectsInLinks)
                    {
                        // Links are filled from holders only when the caller asked for it;
                        // otherwise only the relation receives the results.
                        SetObjectsInLoader(isPartialLoad, converter.LinksTable);
                    }

                    // Runs on both routes and hands the relation whatever it did not receive yet:
                    // objects with their link modifications, and hierarchy links.
                    AppendLoadedObjects(settings, relation, loadedObjects, linkedLinks, converter, table, setObjectsInLinks, useStaticReference, hierarchyLoading);
                }
                else
                {
                    // With nothing linked, master links are emptied only if this load was meant to
                    // set them, and the relation then gets an empty Id map.
                    if (useStaticReference || setObjectsInLinks)
                        SetEmptyLinkedObjects(relation, isPartialLoad);
                }
            }
        }

        /// <summary>
        /// Async twin of the RelationTree Load with the same order of steps; the token also reaches
        /// the converter, the access filter, configuration filters and the hierarchy reload.
        /// </summary>
        public async ValueTask LoadAsync(LoadSettings loadSettings, RelationTree.Relation relation, bool setObjectsInLinks, bool hierarchy = false, CancellationToken token = default)
        {
            if (!PrepareLoad(loadSettings, relation, setObjectsInLinks,
                out var hierarchyLoading, out var reference, out var relationLoadSettings, out var parameters, out var useStaticReference))
            {
                return;
            }

            var settings = await CreateLoadSettingsCoreAsync(loadSettings, token).ConfigureAwait(false);
            FillSettings(settings, relationLoadSettings, useStaticReference, hierarchyLoading, hierarchy);

            Filter filter = null;

            if (!reference.Connection.IsSystem && !Object.Reference.Connection.IsAdministrator)
            {
                var referenceFilter = await reference.ParameterGroup.GetAccessFilterAsync(token).ConfigureAwait(false);
                MergeFilter(ref filter, referenceFilter);

                var presetFilter = reference.GetAccessFilterInternal();
                MergeFilter(ref filter, presetFilter);
            }

            var isPartialLoad = relationLoadSettings?.Filter is not null;
            AppendRelationFilter(settings, ref filter, relation, isPartialLoad);

            await TryApplyConfigurationSettingsAsync(loadSettings, reference, hierarchyLoading, settings, token).ConfigureAwait(false);

            using (var converter = new Converter(reference.Root, loadSettings, loadHierarchy: hierarchy || settings.LoadHierarchy, token: token))
            using (var reader = await reference.Connection.Server.GetLinkedObjectsAsync(reference.Id, hierarchy, settings, parameters.MasterIds, parameters.PathToRoot, token).ConfigureAwait(false))
            {
                var partCount = await converter.ReadAsync(reader).ConfigureAwait(false);
                var dataTable = converter.LinksTable;
                if (dataTable is not null && dataTable.RowCount > 0)
                {
                    var table = new LinkMapping(dataTable);

                    List<ReferenceObject> loadedObjects = null;
                    List<ComplexHierarchyLink> linkedLinks = null;

                    if (partCount > 1)
                    {
                        loadedObjects = converter.GetObjects();
                        linkedLinks = converter.GetHierarchyLinks();
                    }

                    if (hierarchy)
                        hierarchyLoading = true;

                    if (hierarchyLoading)
                    {
                        /*
                           Подгружаем для иерархических связей объекты, которые могли отсутствовать в таблице с прототипами и быть привязаны к связанным объектам,
                           например: имеем иерархическую группу "Файлы", где есть типы объектов "Файл" и "Папка", объект иерархической ссылки "Папка1" является новым объектом.
                           В таком случае прототипа объекта "Папка1" не будет в таблице прототипов и при привязке к ней объектов "Файл" из ветви "Файлы", объект "Папка1" будет
                           загружен в ComplexHierarchyConverter из-за его отсутствия, что может привести к возникновению зацикленности.
                        */

                        var objectsToLoad = await LoadHierarchyLinksAsync(reference, loadSettings, settings, parameters, loadedObjects, linkedLinks, table, token).ConfigureAwait(false);
                        loadedObjects = objectsToLoad.Item1;
                        linkedLinks = objectsToLoad.Item2;
                    }

                    FillCollection(partCount, hierarchyLoading, setObjectsInLinks, useStaticReference, ref loadedObjects, ref linkedLinks, table, relation);

                    if (useStaticReference)
                    {
                        if (reference.LinkInfo is null && loadedObjects.IsNullOrEmpty())
                        {
                            if (relationLoadSettings.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.ForbidFullLoading))
                                loadSettings = reference.LoadSettings;

                            var (actualObjects, obsoleteObjects) = await reference.CheckActualAndFindWithCachedAsync(table.GetLinkedObjectKeys(), loadSettings, token).ConfigureAwait(false);

                            loadedObjects = actualObjects;

                            if (obsoleteObjects.Count > 0)
                                await RelationTree.LoadParametersAsync(obsoleteObjects, loadSettings, token).ConfigureAwait(false);
                        }

                        var idMap = SetLinkedObjectsForStaticReference(table, (reference.LinkInfo is null) ? reference : null, isPartialLoad, parameters.MasterIds);
                        relation.IdMap = new IdLinkMap(idMap);
                    }
                    else if (setObjectsInLinks)
                    {
                        SetObjectsInLoader(isPartialLoad, converter.LinksTable);
                    }

                    AppendLoadedObjects(settings, relation, loadedObjects, linkedLinks, converter, table, setObjectsInLinks, useStaticReference, hierarchyLoading);
                }
                else
                {
                    if (useStaticReference || setObjectsInLinks)
                        SetEmptyLinkedObjects(relation, isPartialLoad);
                }
            }
        }

        /// <summary>
        /// Adds configuration-settings filters to the request when ShouldApplyConfigurationSettings
        /// allows and a configuration is found.
        /// </summary>
        private void TryApplyConfigurationSettings(LoadSettings loadSettings, Reference reference, bool hierarchyLoading, ObjectLoadSettings settings)
        {
            // Returns a flag and the configuration, so a missing configuration can end the method
            // as well as a refusal.
            var (apply, configurationSettings) = ShouldApplyConfigurationSettings(loadSettings, reference, hierarchyLoading);

            if (!apply || configurationSettings is null)
                return;

            var filters = new List<LoadSettingsFilter>();

            // The configuration filter is kept only if it has configuration terms; a filter
            // without terms would add nothing.
            var configurationSettingsFilter = configurationSettings.ToLoadSettingsFilter(reference.ParameterGroup, (loadSettings as RelationLoadSettings)?.Relation);
            if (configurationSettingsFilter?.ConfigurationSettingsTerms is not null)
                filters.Add(configurationSettingsFilter);

            // Custom-criteria filters from the configuration are added after the configuration
            // filter.
            AddCustomCriteriaFilters(filters, configurationSettings, reference, loadSettings);

            // The existing filter goes last in the list, and it is also passed to BuildFilter on
            // its own; the result replaces settings.Filter.
            if (settings.Filter is not null)
                filters.Add(settings.Filter);

            settings.Filter = BuildFilter(filters, settings.Filter, true);
        }

        /// <summary>
        /// Async twin of TryApplyConfigurationSettings; only the configuration filter is built
        /// asynchronously, the custom criteria stay synchronous.
        /// </summary>
        private async ValueTask TryApplyConfigurationSettingsAsync(LoadSettings loadSettings, Reference reference, bool hierarchyLoading, ObjectLoadSettings settings, CancellationToken token)
        {
            var (apply, configurationSettings) = ShouldApplyConfigurationSettings(loadSettings, reference, hierarchyLoading);

            if (!apply || configurationSettings is null)
                return;

            var filters = new List<LoadSettingsFilter>();

            var filter = await configurationSettings.ToLoadSettingsFilterAsync(reference.ParameterGroup, (loadSettings as RelationLoadSettings)?.Relation, token).ConfigureAwait(false);
            if (filter?.ConfigurationSettingsTerms is not null)
                filters.Add(filter);

            AddCustomCriteriaFilters(filters, configurationSettings, reference, loadSettings);

            if (settings.Filter is not null)
                filters.Add(settings.Filter);

            settings.Filter = BuildFilter(filters, settings.Filter, true);
        }

        /// <summary>
        /// Decides whether configuration settings apply and which ones; the configuration is
        /// returned even when the flag is false.
        /// </summary>
        private (bool, ConfigurationSettings) ShouldApplyConfigurationSettings(LoadSettings loadSettings, Reference reference, bool hierarchyLoading)
        {
            ConfigurationSettings configurationSettings = null;

            // Settings that turn configuration use off stop the method at once, before any
            // configuration is looked up.
            if (!loadSettings.UseConfigurationSettings)
                return (false, configurationSettings);

            // When Filter already carries configuration-settings terms, they are not applied a
            // second time.
            if (Filter?.ConfigurationSettingsTerms is not null)
                return (false, configurationSettings);

            // Configuration from the relation load settings wins; the reference's own
            // configuration is used only when those settings give none.
            configurationSettings = (loadSettings as RelationLoadSettings)?.ConfigurationSettings ?? reference.ConfigurationSettings;

            // Для иерархических связей фильтр использовать можно только при подгрузке иерархических объектов
            // иначе у нас будет некорректно работать рекурсия при попытке обратиться к каждому дочернему элементу,
            // поскольку иерархическая таблица была предверительно отфильтрована и связи не будут найдены

            if (reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
                return (true, configurationSettings);

            // Complex-hierarchy groups apply the configuration only while hierarchy links are
            // loading; every other hierarchy type always applies it.
            return (hierarchyLoading, configurationSettings);
        }

        /// <summary>
        /// Appends one filter per custom criterion of the configuration, built for the reference
        /// group and the relation from the load settings.
        /// </summary>
        private static void AddCustomCriteriaFilters(List<LoadSettingsFilter> filters, ConfigurationSettings configurationSettings, Reference reference, LoadSettings loadSettings)
        {
            foreach (var filter in configurationSettings.ToLoadSettingsCustomCriteriaFilters(reference.ParameterGroup, (loadSettings as RelationLoadSettings)?.Relation))
            {
                filters.Add(filter);
            }
        }

        /// <summary>
        /// Makes sure every object named by a hierarchy link is loaded, then returns the objects
        /// together with the hierarchy links bound to them.
        /// </summary>
        private static (List<ReferenceObject>, List<ComplexHierarchyLink>) LoadHierarchyLinks(Reference reference, LoadSettings loadSettings, ObjectLoadSettings settings, RequestParameters parameters, List<ReferenceObject> linkedObjects, List<ComplexHierarchyLink> links, LinkMapping table)
        {
            // A second request with the hierarchy flag set is made when no links came back or any
            // linked object key has no link with the same Id.
            if (links is null || table.GetLinkedObjectKeys().Select(x => x.Id).Except(links.Select(x => x.Id)).Any())
            {
                using (var converter = new Converter(reference.Root, loadSettings, loadHierarchy: true))
                using (var reader = reference.Connection.Server.GetLinkedObjects(reference.Id, true, settings, parameters.MasterIds, parameters.PathToRoot))
                {
                    var partCount = converter.Read(reader);

                    // An empty second reply yields no hierarchy links, and the objects are
                    // returned as they came.
                    if (partCount == 0)
                        return (linkedObjects, new List<ComplexHierarchyLink>());

                    links = converter.GetHierarchyLinks();
                }
            }

            // Links can still be null when the reply had parts but no hierarchy rows, and then no
            // links are returned.
            if (links is null)
                return (linkedObjects, new List<ComplexHierarchyLink>());

            // A new list is sized for two ends per link; an existing list is reduced to distinct
            // Ids, which ConvertHierarchyLinks needs for its dictionary.
            if (linkedObjects is null)
                linkedObjects = new List<ReferenceObject>(links.Count * 2);
            else
                linkedObjects = linkedObjects.Distinct(x => x.Id).ToList();

            // Collects parent and child Ids missing from the objects; with links 1→2 and 2→3 and
            // objects {2, 3}, only object 1 is fetched.
            var objectsToLoad = links.Select(lnk => lnk.ChildObjectId).Union(
                links.Select(lnk => lnk.ParentObjectId)).Except(
                    linkedObjects.Select(x => x.Id)).ToList();

            // Missing ends are found through the reference, so no link is later dropped only for
            // an object that was never loaded.
            if (objectsToLoad.Count > 0)
                linkedObjects.AddRange(reference.Find(objectsToLoad));

            // Links whose ends are still not among the objects after the lookup are left out.
            return (linkedObjects, ConvertHierarchyLinks(links, linkedObjects));
        }

        /// <summary>
        /// Async twin of LoadHierarchyLinks with the same checks; the second request and the lookup
        /// of missing objects are awaited.
        /// </summary>
        private static async ValueTask<(List<ReferenceObject>, List<ComplexHierarchyLink>)> LoadHierarchyLinksAsync(Reference reference, LoadSettings loadSettings, ObjectLoadSettings settings, RequestParameters parameters, List<ReferenceObject> linkedObjects, List<ComplexHierarchyLink> links, LinkMapping table, CancellationToken token)
        {
            if (links is null || table.GetLinkedObjectKeys().Select(x => x.Id).Except(links.Select(x => x.Id)).Any())
            {
                using (var converter = new Converter(reference.Root, loadSettings, loadHierarchy: true))
                using (var reader = await reference.Connection.Server.GetLinkedObjectsAsync(reference.Id, true, settings, parameters.MasterIds, parameters.PathToRoot, token).ConfigureAwait(false))
                {
                    var partCount = await converter.ReadAsync(reader).ConfigureAwait(false);

                    if (partCount == 0)
                        return (linkedObjects, new List<ComplexHierarchyLink>());

                    links = converter.GetHierarchyLinks();
                }
            }

            if (links is null)
                return (linkedObjects, new List<ComplexHierarchyLink>());

            if (linkedObjects is null)
                linkedObjects = new List<ReferenceObject>(links.Count * 2);
            else
                linkedObjects = linkedObjects.Distinct(x => x.Id).ToList();

            var objectsToLoad = links.Select(lnk => lnk.ChildObjectId).Union(
                links.Select(lnk => lnk.ParentObjectId)).Except(
                    linkedObjects.Select(x => x.Id)).ToList();

            if (objectsToLoad.Count > 0)
                linkedObjects.AddRange(await reference.FindAsync(objectsToLoad, token: token).ConfigureAwait(false));

            return (linkedObjects, ConvertHierarchyLinks(links, linkedObjects));
        }

        /// <summary>
        /// Works out the reference, request parameters and hierarchy mode for the RelationTree
        /// loads; false tells the caller to stop.
        /// </summary>
        private bool PrepareLoad(LoadSettings loadSettings, RelationTree.Relation relation, bool setObjectsInLinks,
            out bool hierarchyLoading, out Reference reference, out RelationLoadSettings relationLoadSettings, out RequestParameters parameters, out bool useStaticReference)
        {
            relationLoadSettings = loadSettings as RelationLoadSettings;
            useStaticReference = relationLoadSettings?.StaticReference is not null;

            ParameterGroup parameterGroup = relation.LoadSettings.MasterGroup;
            hierarchyLoading = false;

            reference = null;
            parameters = null;

            // When the relation's master group is a hierarchy table, its own master group holds
            // the reference, and the load becomes hierarchy loading.
            if (parameterGroup.IsHierarchyTable)
            {
                parameterGroup = parameterGroup.MasterGroup;
                hierarchyLoading = true;
            }

            // No reference info on the group means there is nothing to load.
            if (!(parameterGroup.ReferenceInfo is not null))
                return false;

            parameters = GetOptimizeRequestParameters();
            if (parameters is null)
                return false;

            // The holder map is needed only when links are to be filled; otherwise results go to
            // the relation alone.
            if (setObjectsInLinks)
                FillObjectCollections();

            // Either the static reference is reused or a new reference of the resolved group is
            // created.
            reference = useStaticReference ? relationLoadSettings.StaticReference : parameterGroup.ReferenceInfo.CreateReference();

            return true;
        }

        /// <summary>
        /// Sets hierarchy and object-loading flags on the request settings from the relation
        /// settings and the mode of this load.
        /// </summary>
        private static void FillSettings(ObjectLoadSettings settings, RelationLoadSettings relationLoadSettings, bool useStaticReference, bool hierarchyLoading, bool hierarchy)
        {
            // LoadHierarchy is true only when the relation settings exist and ask for it.
            settings.LoadHierarchy = relationLoadSettings?.LoadHierarchy is true;

            if (!hierarchy && useStaticReference && (
                relationLoadSettings?.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.ForbidFullLoading) is true ||
                relationLoadSettings?.StaticReference.Cache.HasLoadedObject is true))
            {
                // As in the other Load, a static reference whose cache is filled or whose full
                // loading is forbidden asks for link rows only, plus CheckVersion on request; a
                // hierarchy request skips this.
                settings.Flags |= AdditionalFlags.NotLoadObjects;

                if (relationLoadSettings.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.CheckVersion))
                    settings.Flags |= AdditionalFlags.CheckVersion;
            }

            // Hierarchy loading outside a hierarchy request needs only the link rows, since
            // objects come later through LoadHierarchyLinks.
            if (!hierarchy && hierarchyLoading)
            {
                settings.Flags |= AdditionalFlags.NotLoadObjects;
            }
        }

        /// <summary>
        /// Merges the relation's filter into the running filter and writes the result into the
        /// settings.
        /// </summary>
        private void AppendRelationFilter(ObjectLoadSettings settings, ref Filter filter, RelationTree.Relation relation, bool isPartialLoad)
        {
            // No access filter and no partial load means no filtering at all, and settings.Filter
            // is left unchanged.
            if (filter is null && !isPartialLoad)
                return;

            // The relation filter comes from the relation's load settings, not from the
            // RelationLoadSettings passed to Load.
            MergeFilter(ref filter, relation.LoadSettings.Filter);

            var filterContext = GetFilterContext();
            filter.Validate(filterContext);

            settings.Filter = filter.ToLoadSettingsFilter(filterContext);
        }

        /// <summary>
        /// Fills holders from the reply for the non-static route; the ref arguments are replaced
        /// with the matched results.
        /// </summary>
        private void FillCollection(int partCount, bool hierarchyLoading, bool setObjectsInLinks, bool useStaticReference,
            ref List<ReferenceObject> loadedObjects, ref List<ComplexHierarchyLink> linkedLinks, LinkMapping table, RelationTree.Relation relation)
        {
            // Nothing happens when only link rows came back outside hierarchy loading, when links
            // are not to be filled, or on the static route.
            if ((partCount <= 1 && !hierarchyLoading) || !setObjectsInLinks || useStaticReference)
                return;

            // Hierarchy loading fills only hierarchy-link holders; loadedObjects stay as they
            // were.
            if (hierarchyLoading)
            {
                linkedLinks = FillHierarchyLinkCollection(table, linkedLinks);
                return;
            }

            // The relation receives the first copy of each object, so it holds each Id once.
            loadedObjects = FillObjectCollection(table, loadedObjects);
            relation.SetObjects(loadedObjects);
        }

        /// <summary>
        /// Gives the relation what the earlier steps did not: objects together with their link
        /// modifications, and hierarchy links.
        /// </summary>
        private static void AppendLoadedObjects(ObjectLoadSettings settings, RelationTree.Relation relation, List<ReferenceObject> loadedObjects,
            List<ComplexHierarchyLink> linkedLinks, Converter converter, LinkMapping table, bool setObjectsInLinks, bool useStaticReference, bool hierarchyLoading)
        {
            // Without loaded objects nothing is appended, hierarchy links included.
            if (loadedObjects.IsNullOrEmpty())
                return;

            // When holders were filled, FillCollection has already set the objects on the
            // relation; otherwise they are set here with modifications from the link table.
            if (!setObjectsInLinks || useStaticReference)
            {
                var linkModificationMap = table.ConvertLinks(loadedObjects);
                relation.SetObjects(loadedObjects, linkModificationMap);
            }

            // Hierarchy loading hands over the links found earlier, with their own modification
            // map.
            if (hierarchyLoading)
            {
                var linkModificationMap = table.ConvertLinks(linkedLinks);
                relation.SetHierarchyLinks(linkedLinks, linkModificationMap);
            }
            else if (settings.LoadHierarchy)
            {
                // Otherwise, when hierarchy rows were requested, the converter's links are bound
                // to the loaded objects, and links with a missing end are dropped.
                var hierarchyLinks = ConvertHierarchyLinks(converter.GetHierarchyLinks(), loadedObjects);

                relation.SetHierarchyLinks(hierarchyLinks);
            }
        }

        /// <summary>
        /// Clears the master links the same way as for an empty static load and gives the relation
        /// an empty Id map.
        /// </summary>
        private void SetEmptyLinkedObjects(RelationTree.Relation relation, bool isPartialLoad)
        {
            SetEmptyLinkedObjectsForStaticReference(isPartialLoad);
            relation.IdMap = IdLinkMap.Empty;
        }

        /// <summary>
        /// Проходим по таблице link. Устанавливаем в ссылках ( PropertyInfo.SetValue PropertyLink'а ) значения из таблиц
        /// Если статичная, то также проходим по текущим group_link_to линкам и также устанавливаем ключи, проверяем на актуальность объекты и используем их, а не загружаемые
        /// Иначе последующее обращение к ссылкам в мастерах будет устарелым
        /// </summary>
        private Dictionary<int, List<VersionKey>> SetLinkedObjectsForStaticReference(LinkMapping table, Reference reference, bool isPartialLoad, IReadOnlyCollection<int> masterIds)
        {
            // Keys are grouped by master Id; this map is both used for the links and returned to
            // the caller.
            Dictionary<int, List<VersionKey>> linkKeysMap = table.GetLinkKeysMapByMaster();

            // Only when there are more master Ids than MaxMasterIds is the map passed to
            // LinkMapping.Distinct, which works on it in place.
            if (masterIds.Count > MaxMasterIds)
            {
                LinkMapping.Distinct(linkKeysMap);
            }

            // To-one and to-many relations take separate paths; a relation that is neither leaves
            // every link untouched but still returns the map.
            if (Relation.IsLinkToOne)
            {
                foreach (DesktopObject do1 in MasterObjects)
                {
                    OneToOneLink link = do1.Links.ToOne.Find(Relation);
                    if (link is null)
                        continue;
                    // Unlike the empty case, links with unsaved changes are not skipped here.
                    SetToOneLinkKey(do1, link, linkKeysMap, isPartialLoad);

                    // A master that is changing and whose linked reference is initialized also
                    // gets its object filled from the new key, using the reference passed in,
                    // which can be null.
                    if (link.IsLinkedReferenceInitialized && do1.Changing)
                    {
                        link.FillObjectFromKey(reference);
                    }
                }
            }
            else if (Relation.IsLinkToMany)
            {
                foreach (DesktopObject do1 in MasterObjects)
                {
                    // A to-many link of another type casts to null and is skipped.
                    var link = do1.Links.ToMany.Find(Relation) as OneToManyLink;
                    if (link is null)
                        continue;
                    SetToManyLinkKeys(do1, link, linkKeysMap, isPartialLoad);
                    if (link.IsLinkedReferenceInitialized && do1.Changing)
                    {
                        link.FillObjectsFromKey(reference);
                    }
                }
            }

            return linkKeysMap;
        }

        /// <summary>
        /// Turns the keys found for one master into the single key of a to-one link.
        /// </summary>
        private void SetToOneLinkKey(DesktopObject ro, OneToOneLink link, Dictionary<int, List<VersionKey>> linkKeysMap, bool isPartialLoad)
        {
            VersionKey objectKey;
            if (linkKeysMap.TryGetValue(ro.Id, out List<VersionKey> objectKeyList))
            {
                // An empty list gives an empty key; more than one key throws, listing the Ids
                // quoted, so keys 5 and 7 read '5', '7', together with the relation name.
                if (objectKeyList.Count == 0)
                    objectKey = VersionKey.Empty;
                else if (objectKeyList.Count != 1)
                    throw new InvalidOperationException(string.Format(Strings.Messages.LinkObjectsLoadingError, string.Join(", ", objectKeyList.Select(l => "'" + l.Id + "'")), Relation.Name));
                else
                    objectKey = objectKeyList[0];
            }
            else
            {
                // A master with no row in the table gets an empty key as well.
                objectKey = VersionKey.Empty;
            }

            link.SetObjectKey(objectKey, isPartialLoad);
        }

        /// <summary>
        /// A to-many link takes the master's keys as they stand, or empty keys when the master has
        /// no rows.
        /// </summary>
        private static void SetToManyLinkKeys(DesktopObject ro, OneToManyLink link, Dictionary<int, List<VersionKey>> linkKeysMap, bool isPartialLoad)
        {
            if (linkKeysMap.TryGetValue(ro.Id, out List<VersionKey> objectKeys))
                link.SetObjectKeys(objectKeys, isPartialLoad);
            else
                link.SetEmptyObjectKeys(isPartialLoad);
        }

        /// <summary>
        /// Empties the links of every master; despite its name it also runs for non-static loads
        /// when the reply is empty.
        /// </summary>
        private void SetEmptyLinkedObjectsForStaticReference(bool isPartialLoad)
        {
            if (Relation.IsLinkToOne)
            {
                foreach (DesktopObject ro in MasterObjects)
                {
                    var link = ro.Links.ToOne.Find(Relation);
                    // Links with unsaved changes are left alone, as are masters without this link.
                    if (link is null || link.IsChanged)
                        continue;

                    link.SetEmptyObjectKey(isPartialLoad);
                }
            }
            else if (Relation.IsLinkToMany)
            {
                foreach (DesktopObject ro in MasterObjects)
                {
                    var link = ro.Links.ToMany.Find(Relation) as OneToManyLink;
                    if (link is null || link.IsChanged)
                        continue;

                    link.SetEmptyObjectKeys(isPartialLoad);
                }
            }
        }

        /// <summary>
        /// Binds hierarchy links to their parent and child objects in place and returns the bound
        /// links in source order.
        /// </summary>
        private static List<ComplexHierarchyLink> ConvertHierarchyLinks(List<ComplexHierarchyLink> source, List<ReferenceObject> objects)
        {
            // The objects must have unique Ids, since ToDictionary throws on a repeated key.
            var objectDictionary = objects.ToDictionary(obj => obj.Id);

            var hierarchyLinks = new List<ComplexHierarchyLink>(source.Count);
            foreach (var link in source)
            {
                // A link is kept only when both ends are present; with objects {1, 2}, link 1→2 is
                // kept and 2→3 is dropped.
                if (objectDictionary.TryGetValue(link.ParentObjectId, out var parentObject) &&
                    objectDictionary.TryGetValue(link.ChildObjectId, out var childObject))
                {
                    link.ParentObject = parentObject;
                    link.ChildObject = childObject;

                    hierarchyLinks.Add(link);
                }
            }

            return hierarchyLinks;
        }

        #endregion

        #region Converter

        /// <summary>
        /// Reads the server reply part by part, setting the link table and complex-hierarchy rows
        /// aside and passing other parts to the base object conversion.
        /// </summary>
        class Converter : ObjectConverter
        {
            #region Fields

            readonly bool _loadHierarchy;
            readonly string _hierarchyGroupTableName;
            readonly HierarchyReadAction _readAction;

            readonly List<ComplexHierarchyLink> _hierarchyLinks = new List<ComplexHierarchyLink>();

            #endregion

            #region Constructors

            public Converter(ReferenceObject parentObject, LoadSettings loadSettings, bool loadHierarchy = false, CancellationToken token = default)
                : base(parentObject, loadSettings, token)
            {
                var parameterGroup = parentObject.Reference.ParameterGroup;

                // Hierarchy rows are read only if requested and the reference group is a complex
                // hierarchy; otherwise such parts go to the base conversion.
                _loadHierarchy = loadHierarchy && parameterGroup.HierarchyType == ReferenceHierarchyType.Complex;
                // The read action is created for every group, although only the hierarchy branch
                // uses it.
                _readAction = HierarchyReadAction.Create(parameterGroup);

                // Hierarchy rows are found by a table named after the hierarchy group Id.
                if (_loadHierarchy)
                    _hierarchyGroupTableName = parameterGroup.HierarchyGroup.Id.ToString();
            }

            #endregion

            #region Properties

            protected override bool LoadRelations
            {
                get { return false; }
            }

            /// <summary>
            /// Set once a link-table part arrives and null until then; the Load methods treat null
            /// like an empty table.
            /// </summary>
            public DynamicDataTable LinksTable { get; private set; }

            #endregion

            #region Methods

            /// <summary>
            /// A null from ConvertCore means the part is ordinary and falls to the base conversion.
            /// </summary>
            protected override List<ReferenceObject> Convert(DynamicDataSet part)
            {
                return ConvertCore(part) ?? base.Convert(part);
            }

            protected override async ValueTask<List<ReferenceObject>> ConvertAsync(DynamicDataSet part)
            {
                return ConvertCore(part) ?? await base.ConvertAsync(part).ConfigureAwait(false);
            }

            /// <summary>
            /// Handles the two special part kinds and returns an empty list for them, so they add
            /// no objects; null signals any other part.
            /// </summary>
            private List<ReferenceObject> ConvertCore(DynamicDataSet part)
            {
                // The link-table part is kept for matching later, not converted into objects.
                if (part.Name == SystemDataSetTables.LinkDataTable)
                {
                    LinksTable = part.Find(SystemDataSetTables.LinkDataTable);
                    return new List<ReferenceObject>();
                }

                if (_loadHierarchy)
                {
                    var dataTable = part.Find(_hierarchyGroupTableName);
                    if (dataTable is not null)
                    {
                        var links = new List<ComplexHierarchyLink>(dataTable.RowCount);

                        // The mapping is built once per part and reused for every row.
                        ObjectsMapping objectsMapping = ObjectsMapping.Create(dataTable, 0);

                        var reference = _parentObject.Reference;
                        for (int row = 0; row < dataTable.RowCount; row++)
                        {
                            // On cancellation an empty list is returned and links already read
                            // from this part are discarded.
                            if (Token.IsCancellationRequested)
                                return new List<ReferenceObject>();

                            // A row that converts to null adds no link.
                            var link = ComplexHierarchyConverter.ConvertLink(reference, objectsMapping, row, _readAction);
                            if (link is not null)
                                links.Add(link);
                        }

                        // Links add up across parts, so GetHierarchyLinks returns links from every
                        // hierarchy part read.
                        _hierarchyLinks.AddRange(links);

                        return new List<ReferenceObject>();
                    }
                }

                // Parts that are neither the link table nor, with hierarchy reading on, a part
                // holding the hierarchy table fall through to the base.
                return null;
            }

            /// <summary>
            /// Returns the internal list itself, not a copy; it is empty when no hierarchy part was
            /// read.
            /// </summary>
            public List<ComplexHierarchyLink> GetHierarchyLinks()
            {
                return _hierarchyLinks;
            }

            #endregion
        }

        #endregion
    }
}
