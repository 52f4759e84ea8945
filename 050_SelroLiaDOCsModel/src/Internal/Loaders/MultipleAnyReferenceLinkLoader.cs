/*
 * Loads the objects linked through one "any reference" relation for a whole batch of master
 * objects with a single server request, then spreads the results back over the masters' links and
 * the relation. TryFill or TryFillAsync first gets the request parameters and stops the load when
 * there are none. They can also build ObjectCollections, and they pick static-reference mode and
 * its load flags. Load and LoadAsync then read objects and a links table through
 * AnyReferenceObjectConverter, and wrap that table in AnyLinkMapping. From there, either each
 * master link gets its own object copies, or the links get only version keys and the relation gets
 * an IdMap. ObjectCollections is shared state, filled once and then reused.
 */
namespace SelroLia.DOCs.Model.Internal.Loaders;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using static SelroLia.DOCs.Model.References.Links.RelationTree;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;
using AnyReferenceLink = SelroLia.DOCs.Model.References.Links.AnyReferenceLink;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using static SelroLia.DOCs.Model.References.Links.RelationTree;

#nullable enable

/// <summary>
/// Batch loader for an any-reference relation; it holds the same four inputs as the base loader.
/// </summary>
internal class MultipleAnyReferenceLinkLoader : MultipleRelationLoader
{
    /// <summary>
    /// The base constructor receives the link before the master objects, so the argument order
    /// differs from this constructor's.
    /// </summary>
    public MultipleAnyReferenceLinkLoader(IEnumerable<ReferenceObject> rootObjects, IEnumerable<DesktopObject> masterObjects, ParameterGroup link, List<int> pathToRoot)
        : base(rootObjects, link, masterObjects, pathToRoot)
    {
    }

    /// <summary>
    /// Maps each master Id to wrappers around that master's link for this relation. Masters without
    /// such a link get no entry, so their link rows are later ignored. A repeated master Id adds a
    /// second wrapper to the same list, and each wrapper then receives its own copies.
    /// </summary>
    private void FillObjectCollections()
    {
        // Already filled: returning here keeps repeated loads from adding duplicate wrappers.
        if (this.ObjectCollections.Count > 0)
            return;

        foreach (DesktopObject masterObject in this.MasterObjects)
        {
            var anyRelation = masterObject.Links.AnyReference.Find(this.Relation);
            if (anyRelation == null)
                continue;

            if (this.ObjectCollections.TryGetValue(masterObject.Id, out var list) == false)
            {
                this.ObjectCollections.Add(masterObject.Id, list = new List<RelationObjects>());
            }

            list.Add(new AnyRelationObjects(anyRelation));
        }
    }

    /// <summary>
    /// Only ReferenceObject masters take part; they are grouped by class, and classes whose
    /// relations do not include this relation are dropped.
    /// </summary>
    protected sealed override IEnumerable<IGrouping<ClassObject, ReferenceObject>> GetMasterObjectGroups()
    {
        return
            from obj in this.MasterObjects.OfType<ReferenceObject>()
            group obj by obj.Class into g
            where g.Key.GetRelations().Contains(this.Relation)
            select g;
    }

    /// <summary>
    /// Any-reference loading applies no filter, so both variants yield null; the async default is
    /// an already completed null result.
    /// </summary>
    protected override LoadSettingsFilter? GetFilter(LoadSettings loadSettings) => null;

    protected override ValueTask<LoadSettingsFilter?> GetFilterAsync(LoadSettings loadSettings, CancellationToken token) => default;

    /// <summary>
    /// A null parameter set means there is nothing to ask for, so 0 is returned without a server
    /// call.
    /// </summary>
    public override int GetCount(LoadSettings loadSettings)
    {
        var parameters = this.GetOptimizeRequestParameters();
        if (parameters == null)
            return 0;

        var settings = this.CreateLoadSettingsCore(loadSettings);

        return this.Relation.Connection.Server.GetLinkedObjectsCount(
            this.Relation.Id, false, settings, parameters.MasterIds, parameters.PathToRoot);
    }

    public override async ValueTask<int> GetCountAsync(LoadSettings loadSettings, CancellationToken token = default)
    {
        var parameters = this.GetOptimizeRequestParameters();
        if (parameters == null)
            return 0;

        var settings = await this.CreateLoadSettingsCoreAsync(loadSettings, token).ConfigureAwait(false);

        return await this.Relation.Connection.Server.GetLinkedObjectsCountAsync(
            this.Relation.Id, false, settings, parameters.MasterIds, parameters.PathToRoot, token
            ).ConfigureAwait(false);
    }

    /// <summary>
    /// Looks each loaded object up in the links table by reference Id, then by object Id, and adds
    /// a copy to every wrapper of every master that links to it. An object linked from two masters
    /// therefore yields two copies, and an object with no link row yields none. The returned list
    /// holds only these copies.
    /// </summary>
    private List<ReferenceObject> FillObjectCollection(AnyLinkMapping table, List<ReferenceObject> loadedObjects)
    {
        var linkObjectsMap = table.ConvertAnyReferenceLinksToMapBySlave(loadedObjects.Count);
        var newObjectsList = new List<ReferenceObject>(loadedObjects.Count);

        foreach (var ro in loadedObjects)
        {
            if (!linkObjectsMap.TryGetValue(ro.Reference.Id, out var map)
                || !map.TryGetValue(ro.Id, out var links))
                continue;

            foreach (var link in links)
            {
                if (!this.ObjectCollections.TryGetValue(link.MasterObjectId, out var list))
                    continue;

                foreach (var master in list.OfType<AnyRelationObjects>())
                {
                    // если для существующего объекта удалена связь - пропуск
                    if (master.LinkInfo.IsObjectRemoved(ro))
                        continue;

                    // The copy is bound to the reference instance that this master's link keeps
                    // for the object's reference Id.
                    var anyReference = master.LinkInfo.GetReference(ro.Reference.Id);

                    var newObj = ro.CopyTo(anyReference);
                    // Adding to master.Objects changes the collection the link already holds, so
                    // the object shows up without another assignment.
                    master.Objects.Add(newObj);
                    newObjectsList.Add(newObj);
                }
            }
        }

        return newObjectsList;
    }

    /// <summary>
    /// Hands each wrapper's collected objects to its link. Links with no collected objects get
    /// empty keys instead of an empty object list.
    /// </summary>
    private void SetObjectsInLoader()
    {
        foreach (var mol in this.ObjectCollections.Values.SelectMany(list => list).OfType<AnyRelationObjects>())
        {
            if (mol.LinkInfo.IsModified)
            {
                // Если связь была загружена полностью - значит, в ней уже лежат актуальные объекты с нужными типами видов
                continue;
            }

            if (mol.IsEmptyObjects)
            {
                mol.LinkInfo.SetEmptyObjectKeys();
            }
            else
            {
                mol.LinkInfo.SetObjectsInLoader(mol.Objects);
            }
        }
    }

    /// <summary>
    /// Outs start at safe defaults so that a false return leaves nothing half set. Static-reference
    /// mode needs RelationLoadSettings carrying a StaticReferenceFunc. The reference resolver it
    /// builds throws ArgumentException instead of returning null.
    /// </summary>
    private bool TryFill(LoadSettings loadSettings, bool setObjectsInLinks, out RequestParameters? parameters,
        out Func<int, Reference>? getReference, out bool useStaticReference, out ObjectLoadSettings? settings)
    {
        getReference = null;
        useStaticReference = false;
        settings = null;

        parameters = this.GetOptimizeRequestParameters();
        if (parameters == null)
            return false;

        // Must run before reading, because FillObjectCollection and SetObjectsInLoader work only
        // on ObjectCollections.
        if (setObjectsInLinks)
        {
            this.FillObjectCollections();
        }

        var relationLoadSettings = loadSettings as RelationLoadSettings;
        useStaticReference = relationLoadSettings?.StaticReferenceFunc != null;

        if (useStaticReference)
        {
            getReference = referenceId =>
                relationLoadSettings!.GetStaticReferenceByFunc(referenceId)
                    ?? throw new ArgumentException($"StaticReference Id:{referenceId}");
        }

        settings = this.CreateLoadSettingsCore(loadSettings);

        // NotLoadObjects is set only when full loading is forbidden, and CheckVersion is added
        // only inside that case, never by itself.
        if (useStaticReference && relationLoadSettings!.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.ForbidFullLoading))
        {
            settings.Flags |= AdditionalFlags.NotLoadObjects;

            if (relationLoadSettings.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.CheckVersion))
            {
                settings.Flags |= AdditionalFlags.CheckVersion;
            }
        }

        return true;
    }

    /// <summary>
    /// Async twin of TryFill, returning its results as a tuple because async methods cannot have
    /// out parameters.
    /// </summary>
    private async ValueTask<(bool Success, RequestParameters? parameters, Func<int, Reference>? getReference, bool useStaticReference, ObjectLoadSettings? settings)>
        TryFillAsync(LoadSettings loadSettings, bool setObjectsInLinks, CancellationToken token)
    {
        var parameters = this.GetOptimizeRequestParameters();
        if (parameters == null)
            return (false, null, null, false, null);

        if (setObjectsInLinks)
        {
            this.FillObjectCollections();
        }

        var relationLoadSettings = loadSettings as RelationLoadSettings;
        var useStaticReference = relationLoadSettings?.StaticReferenceFunc != null;

        Func<int, Reference>? getReference = null;
        if (useStaticReference)
        {
            getReference = referenceId =>
                relationLoadSettings!.GetStaticReferenceByFunc(referenceId)
                    ?? throw new ArgumentException($"StaticReference Id:{referenceId}");
        }

        var settings = await this.CreateLoadSettingsCoreAsync(loadSettings, token).ConfigureAwait(false);

        if (useStaticReference && relationLoadSettings!.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.ForbidFullLoading))
        {
            settings.Flags |= AdditionalFlags.NotLoadObjects;

            if (relationLoadSettings.StaticReferenceSettings.HasFlag(StaticReferenceLoadSettings.CheckVersion))
            {
                settings.Flags |= AdditionalFlags.CheckVersion;
            }
        }

        return (true, parameters, getReference, useStaticReference, settings);
    }

    /// <summary>
    /// Does nothing when TryFill fails. The reader and the converter are disposed when the method
    /// ends.
    /// </summary>
    public void Load(LoadSettings loadSettings, Relation relation, bool setObjectsInLinks)
    {
        if (!this.TryFill(loadSettings, setObjectsInLinks, out var parameters, out var getReference, out var useStaticReference, out var settings))
            return;

        using var converter = new AnyReferenceObjectConverter(this.Relation.Connection, loadSettings, getReference);

        using (var reader = this.Relation.Connection.Server.GetLinkedObjects(
            this.Relation.Id, false, settings!, parameters!.MasterIds, parameters.PathToRoot))
        {
            // count is the number of objects read; the links table is checked separately, because
            // it can have rows even when count is 0.
            var count = converter.Read(reader);

            var table = converter.LinksTable;
            if (table != null && table.RowCount > 0)
            {
                var linkTable = new AnyLinkMapping(table);

                List<ReferenceObject>? loadedObjects = null;
                var isRelationFilled = false;

                if (count > 0)
                {
                    loadedObjects = converter.GetObjects();

                    // In static-reference mode objects are not copied into master collections;
                    // links get keys instead, set further down.
                    if (setObjectsInLinks && !useStaticReference)
                    {
                        // The relation gets the per-master copies, not the raw loaded objects, and
                        // isRelationFilled then stops the second SetObjects below.
                        loadedObjects = this.FillObjectCollection(linkTable, loadedObjects);  // Объект в существующих коллекциях, изменения будут видны
                        relation.SetObjects(loadedObjects);

                        isRelationFilled = true;
                    }
                }

                if (useStaticReference)
                {
                    // When the server sent no objects, the linked keys are grouped by reference Id
                    // and looked up through the static references. The list capacity is the total
                    // key count, for example 3 keys in one reference plus 2 in another gives 5.
                    if (loadedObjects.IsNullOrEmpty())
                    {
                        var linkedObjectKeys = linkTable.GetAnyReferenceLinkedObjectKeys();
                        loadedObjects = new List<ReferenceObject>(linkedObjectKeys.Sum(p => p.Value.Count));
                        foreach (var pair in linkedObjectKeys)
                        {
                            var reference = getReference!(pair.Key);
                            if (reference != null)
                            {
                                loadedObjects.AddRange(
                                    reference.CheckActualAndFind(pair.Value, loadSettings));
                            }
                        }
                    }

                    // The map runs from master Id to reference Id to version keys and becomes the
                    // relation's IdMap.
                    var map = SetLinkedObjectsForStaticReference(linkTable, getReference!);
                    relation.IdMap = new ReferenceIdLinkMap(map);
                }
                else
                {
                    // Without static references, the copies collected by FillObjectCollection are
                    // now pushed into the links.
                    if (setObjectsInLinks)
                        this.SetObjectsInLoader();
                }

                // Reached in static mode, or when links are not filled. The table pairs the
                // objects with their masters for the relation.
                if (!loadedObjects.IsNullOrEmpty() && !isRelationFilled)
                {
                    var links = linkTable.ConvertAnyReferenceLinks(loadedObjects!);
                    relation.SetObjects(loadedObjects!, links);
                }
            }
            else if (useStaticReference || setObjectsInLinks)
            {
                this.SetEmptyLinkedObjectsForStaticReference();
                relation.IdMap = ReferenceIdLinkMap.Empty;
            }
        }
    }

    /// <summary>
    /// Same steps as Load, except that reading, settings creation and static-reference lookup are
    /// awaited and the token is passed on.
    /// </summary>
    public async ValueTask LoadAsync(LoadSettings loadSettings, Relation relation, bool setObjectsInLinks, CancellationToken token)
    {
        var (Success, parameters, getReference, useStaticReference, settings) = await this.TryFillAsync(loadSettings, setObjectsInLinks, token).ConfigureAwait(false);
        if (!Success)
            return;

        using var converter = new AnyReferenceObjectConverter(this.Relation.Connection, loadSettings, getReference, token);

        using (var reader = await this.Relation.Connection.Server.GetLinkedObjectsAsync(
                this.Relation.Id, false, settings!, parameters!.MasterIds, parameters!.PathToRoot, token).ConfigureAwait(false))
        {
            var count = await converter.ReadAsync(reader).ConfigureAwait(false);

            var table = converter.LinksTable;
            if (table != null && table.RowCount > 0)
            {
                var linkTable = new AnyLinkMapping(table);

                List<ReferenceObject>? loadedObjects = null;
                var isRelationFilled = false;

                if (count > 0)
                {
                    loadedObjects = converter.GetObjects();

                    if (setObjectsInLinks && !useStaticReference)
                    {
                        // As in Load, the relation receives the copies placed in the existing
                        // collections.
                        loadedObjects = this.FillObjectCollection(linkTable, loadedObjects);  // Объект в существующих коллекциях, изменения будут видны
                        relation.SetObjects(loadedObjects);

                        isRelationFilled = true;
                    }
                }

                if (useStaticReference)
                {
                    if (loadedObjects.IsNullOrEmpty())
                    {
                        var linkedObjectKeys = linkTable.GetAnyReferenceLinkedObjectKeys();
                        loadedObjects = new List<ReferenceObject>(linkedObjectKeys.Sum(p => p.Value.Count));
                        foreach (var pair in linkedObjectKeys)
                        {
                            var reference = getReference!.Invoke(pair.Key);
                            if (reference != null)
                            {
                                // Objects found through each static reference are gathered into
                                // one list for the relation.
                                loadedObjects.AddRange(
                                    await reference.CheckActualAndFindAsync(pair.Value, loadSettings, token).ConfigureAwait(false)
                                );
                            }
                        }
                    }

                    var map = SetLinkedObjectsForStaticReference(linkTable, getReference!);
                    relation.IdMap = new ReferenceIdLinkMap(map);
                }
                else
                {
                    if (setObjectsInLinks)
                        this.SetObjectsInLoader();
                }

                // Same rule as in Load: objects not already placed get their links from the table.
                if (!loadedObjects.IsNullOrEmpty() && !isRelationFilled)
                {
                    var links = linkTable.ConvertAnyReferenceLinks(loadedObjects!);
                    relation.SetObjects(loadedObjects!, links);
                }
            }
            else if (useStaticReference || setObjectsInLinks)
            {
                this.SetEmptyLinkedObjectsForStaticReference();
                relation.IdMap = ReferenceIdLinkMap.Empty;
            }
        }
    }

    /// <summary>
    /// Gives each master's link for this relation its keys from the table, or empty keys when the
    /// table has none for that master. Masters whose Changing flag is set also get objects filled
    /// from those keys through getReference. The full key map is returned for the relation's IdMap.
    /// </summary>
    private Dictionary<int, Dictionary<int, List<VersionKey>>> SetLinkedObjectsForStaticReference(AnyLinkMapping table, Func<int, Reference> getReference)
    {
        var linkKeysMap = table.GetAnyReferenceLinkKeysMapByMaster();
        foreach (var master in this.MasterObjects)
        {
            var link = master.Links.AnyReference.Find(this.Relation);
            if (link == null)
                continue;

            SetLinkKeys(master, link, linkKeysMap);
            if (master.Changing)
            {
                link.FillObjectsFromKey(getReference);
            }
        }

        return linkKeysMap;
    }

    /// <summary>
    /// Keys are looked up by the master's Id; a master missing from the map gets empty keys rather
    /// than keeping its old ones.
    /// </summary>
    private static void SetLinkKeys(DesktopObject ro, AnyReferenceLink link, Dictionary<int, Dictionary<int, List<VersionKey>>> linkKeysMap)
    {
        if (linkKeysMap.TryGetValue(ro.Id, out var map))
        {
            link.SetObjectKeys(map);
        }
        else
        {
            link.SetEmptyObjectKeys();
        }
    }

    /// <summary>
    /// Used when the links table is empty, in both static and non-static modes. Masters without a
    /// link for this relation are skipped.
    /// </summary>
    private void SetEmptyLinkedObjectsForStaticReference()
    {
        foreach (var master in this.MasterObjects)
        {
            var link = master.Links.AnyReference.Find(this.Relation);
            link?.SetEmptyObjectKeys();
        }
    }

    /// <summary>
    /// Wrapper over a master link that exposes it typed as AnyReferenceLink. The cast in LinkInfo
    /// holds because the constructor accepts only AnyReferenceLink.
    /// </summary>
    protected sealed class AnyRelationObjects : RelationObjects
    {
        public AnyRelationObjects(AnyReferenceLink linkInfo) : base(linkInfo)
        {
        }

        /// <summary>
        /// Hides the base property with a typed view of the same link object.
        /// </summary>
        public new AnyReferenceLink LinkInfo => (AnyReferenceLink)base.LinkInfo;

        public Reference GetAnyLinkReference(int referenceId) => this.LinkInfo.GetReference(referenceId);
    }
}
