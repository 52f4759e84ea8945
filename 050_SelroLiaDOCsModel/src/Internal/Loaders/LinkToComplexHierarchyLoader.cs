/*
 * Loads and holds the links of one master object through the reference's link info, which is
 * checked for being a OneToManyLinkToComplexHierarchy. GetReader asks the server for the master's
 * linked objects in the single link group. The nested Converter turns rows of the hierarchy group
 * table into ComplexHierarchyLink items and skips links that the link info reports as deleted.
 * OnLoad and OnLoadAsync then resolve the parent and child ids with one batch Find and append to
 * _links only the links whose two ends were both found. The collection members expose the child
 * objects of the stored links. Links are added through AddLink or SetLinks, not AddObject.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;
using ReferenceObject = SelroLia.DOCs.Model.References.ReferenceObject;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.Internal.Loaders;

internal class LinkToComplexHierarchyLoader : ObjectComplexHierarchyLoaderBase
{
    /// <summary>
    /// The table name and read action are taken once from the reference's parameter group and
    /// reused for every part.
    /// </summary>
    private class Converter : ComplexHierarchyConverter
    {
        private readonly string _hierarchyGroupTableName;
        private readonly HierarchyReadAction _readAction;

        public Converter(ReferenceObject parentObject, LoadSettings loadSettings, CancellationToken token)
            :
            base(parentObject.Reference, loadSettings, true, token)
        {
            ParameterGroup group = parentObject.Reference.ParameterGroup;
            _hierarchyGroupTableName = group.HierarchyGroup.Id.ToString();
            _readAction = HierarchyReadAction.Create(group);
        }

        protected override List<ConvertedLinkDataObject> Convert(DynamicDataSet part)
        {
            // A part without the hierarchy group table converts to an empty list.
            DynamicDataTable complexHierarchyTable = part.Find(_hierarchyGroupTableName);
            if (complexHierarchyTable != null)
            {
                var result = new List<ComplexHierarchyLink>(complexHierarchyTable.RowCount);
                var indexMap = ObjectsMapping.Create(complexHierarchyTable);

                Reference reference = _parentObject.Reference;

                // The cast may give null. In that case no deleted-link check is made.
                var link = reference.LinkInfo as OneToManyLinkToComplexHierarchy;

                for (int i = 0; i < complexHierarchyTable.RowCount; i++)
                {
                    // Cancellation discards every row converted so far and returns an empty list,
                    // not a partial one.
                    if (Token.IsCancellationRequested)
                    {
                        return new List<ConvertedLinkDataObject>();
                    }

                    // Получаем информацию о связи
                    ComplexHierarchyLink converted = ConvertLink(reference, indexMap, i, _readAction);

                    if (converted != null)
                    {
                        // Skips links that the link info reports as deleted, so a reload does not
                        // bring them back.
                        if (link?.IsLinkDeleted(converted.Id) == true)
                        {
                            continue;
                        }

                        result.Add(converted);
                    }
                }

                return result.Select(lnk => new ConvertedLinkDataObject { Link = lnk }).ToList();
            }

            return new List<ConvertedLinkDataObject>();
        }

        /// <summary>
        /// Runs the synchronous Convert and wraps its result; nothing is awaited.
        /// </summary>
        protected override ValueTask<List<ConvertedLinkDataObject>> ConvertAsync(DynamicDataSet part)
        {
            return new ValueTask<List<ConvertedLinkDataObject>>(Convert(part));
        }
    }

    /// <summary>
    /// Stays null until the first load, AddLink or SetLinks. GetObjects uses this to tell "never
    /// loaded" (null) apart from an empty result.
    /// </summary>
    private List<ComplexHierarchyLink> _links;
    /// <summary>
    /// Only Clear and GetLinks take this lock; the other members read or change _links without it.
    /// </summary>
    private readonly object _lock = new object();

    public LinkToComplexHierarchyLoader(ReferenceObject @object, LoadSettingsFilter filter)
        :
        base(@object, filter)
    {
    }

    /// <summary>
    /// Uses the master object's base id first, then the master hierarchy link's id, and 0 when
    /// neither exists.
    /// </summary>
    private int MasterId
    {
        get
        {
            if (Object.MasterObject != null)
            {
                return Object.MasterObject._baseObject.Id;
            }

            if (Object.MasterHierarchyLink != null)
            {
                return Object.MasterHierarchyLink.Id;
            }

            return 0;
        }
    }

    protected internal override int InheritanceLevel => 1;

    protected override ComplexHierarchyConverter CreateConverter(LoadSettings loadSettings, CancellationToken token = default)
    {
        return new Converter(Object, loadSettings, token);
    }

    protected override ResponseReader<DynamicDataSet> GetReader(ObjectLoadSettings settings, ClientCallContext context = null)
    {
        // Without a master there is nothing to request, so no reader is returned.
        if (MasterId == 0)
        {
            return null;
        }

        int linkGroupId = Object.Reference.LinkInfo.LinkGroup.Id;

        // Asks for the linked objects of exactly one master in exactly one link group, the one
        // from the reference's link info.
        return Object.Reference.Connection.Server.GetLinkedObjects(
            Object.Reference.Id,
            true,
            settings,
            new[] { MasterId },
            new List<int> { linkGroupId },
            context);
    }

    protected override async ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync(ObjectLoadSettings settings, ClientCallContext context = null)
    {
        if (MasterId == 0)
        {
            return null;
        }

        int linkGroupId = Object.Reference.LinkInfo.LinkGroup.Id;

        return await Object.Reference.Connection.Server.GetLinkedObjectsAsync(
            Object.Reference.Id,
            true,
            settings,
            new[] { MasterId },
            new List<int> { linkGroupId },
            context).ConfigureAwait(false);
    }

    /// <summary>
    /// Differs from OnLoadCore only in using the asynchronous Find with the token.
    /// </summary>
    private async ValueTask OnLoadCoreAsync(List<ConvertedLinkDataObject> links, CancellationToken token)
    {
        HashSet<int> objectIds = PrepareObjectIds(links);

        Dictionary<int, ReferenceObject> refDict =
            (await Object.Reference.FindAsync(objectIds, token: token).ConfigureAwait(false)).ToDictionary(ro => ro.Id);

        PostLoadLinks(links, refDict);
    }

    private void OnLoadCore(List<ConvertedLinkDataObject> links)
    {
        HashSet<int> objectIds = PrepareObjectIds(links);

        Dictionary<int, ReferenceObject> refDict = Object.Reference.Find(objectIds).ToDictionary(ro => ro.Id);

        PostLoadLinks(links, refDict);
    }

    /// <summary>
    /// Prepares _links for the incoming batch and collects both the parent and child ids. That is
    /// why the set is sized at two ids per link.
    /// </summary>
    private HashSet<int> PrepareObjectIds(List<ConvertedLinkDataObject> links)
    {
        if (_links == null)
        {
            _links = new List<ComplexHierarchyLink>(links.Count);
        }
        else
        {
            // Grows the capacity so that appends across successive loads keep the earlier links
            // and need no further reallocation.
            _links.Capacity = _links.Count + links.Count;
        }

        var objectIds = new HashSet<int>(links.Count * 2);

        foreach (ConvertedLinkDataObject convertedLink in links)
        {
            objectIds.Add(convertedLink.Link.ChildObjectId);
            objectIds.Add(convertedLink.Link.ParentObjectId);
        }

        return objectIds;
    }

    /// <summary>
    /// A link is kept only when both its parent and child were found; any other link is dropped
    /// without notice. The converted item's Object is set to the child.
    /// </summary>
    private void PostLoadLinks(List<ConvertedLinkDataObject> links, Dictionary<int, ReferenceObject> objects)
    {
        for (int i = 0; i < links.Count; ++i)
        {
            ConvertedLinkDataObject convertedLink = links[i];
            if (convertedLink.Link != null && objects.TryGetValue(convertedLink.Link.ParentObjectId, out ReferenceObject @object)
                && objects.TryGetValue(convertedLink.Link.ChildObjectId, out ReferenceObject child))
            {
                convertedLink.Link.ParentObject = @object;
                convertedLink.Link.ChildObject = child;
                convertedLink.Object = child;
                _links.Add(convertedLink.Link);
            }
        }
    }

    protected override void OnLoad(LoadSettings loadSettings, List<ConvertedLinkDataObject> links)
    {
        OnLoadCore(links);
    }

    protected override async ValueTask OnLoadAsync(LoadSettings loadSettings, List<ConvertedLinkDataObject> links, CancellationToken token)
    {
        await OnLoadCoreAsync(links, token).ConfigureAwait(false);
    }

    public override int GetCount(LoadSettings loadSettings)
    {
        // Asks the server for the count instead of counting loaded links; CountLoaded gives the
        // in-memory count.
        ObjectLoadSettings settings = CreateLoadSettings(loadSettings, -1, 0);

        return LoadCount(settings);
    }

    public override async ValueTask<int> GetCountAsync(LoadSettings loadSettings, CancellationToken token = default)
    {
        ObjectLoadSettings settings = await CreateLoadSettingsAsync(loadSettings, -1, 0, token).ConfigureAwait(false);
        return await LoadCountAsync(settings, token).ConfigureAwait(false);
    }

    protected int LoadCount(ObjectLoadSettings settings)
    {
        int linkGroupId = Object.Reference.LinkInfo.LinkGroup.Id;

        return Object.Reference.Connection.Server.GetLinkedObjectsCount(Object.Reference.Id, true, settings, new[] { MasterId }, new List<int> { linkGroupId }, null);
    }

    protected ValueTask<int> LoadCountAsync(ObjectLoadSettings settings, CancellationToken token)
    {
        int linkGroupId = Object.Reference.LinkInfo.LinkGroup.Id;

        return Object.Reference.Connection.Server.GetLinkedObjectsCountAsync(Object.Reference.Id, true, settings, new[] { MasterId }, new List<int> { linkGroupId }, token);
    }

    protected override ObjectLoadSettings CreateLoadSettings(LoadSettings loadSettings, int count, int offset)
    {
        ObjectLoadSettings settings = base.CreateLoadSettings(loadSettings, count, offset);

        // Requests prototype-state objects when the link's master is a prototype. The async
        // override applies the same rule.
        if (Object.Reference.LinkInfo?.MasterObject?.IsPrototype == true)
        {
            settings.AddState(ReferenceDataObject.States.Prototype);
        }

        return settings;
    }

    protected override async ValueTask<ObjectLoadSettings> CreateLoadSettingsAsync(LoadSettings loadSettings, int count, int offset, CancellationToken token)
    {
        ObjectLoadSettings settings = await base.CreateLoadSettingsAsync(loadSettings, count, offset, token).ConfigureAwait(false);

        if (Object.Reference.LinkInfo?.MasterObject?.IsPrototype == true)
        {
            settings.AddState(ReferenceDataObject.States.Prototype);
        }

        return settings;
    }

    public override int CountLoaded => _links?.Count ?? 0;

    /// <summary>
    /// Matches by child id, not by object reference.
    /// </summary>
    public override bool Contains(ReferenceObject item)
    {
        return _links != null && _links.Any(link => link.ChildObject.Id == item.Id);
    }

    /// <summary>
    /// Clears the base state first. When this loader is the reference's own Objects loader, links
    /// reported as added by the link info are kept. Every other link is removed and its child
    /// object cleared. The loop iterates over a copy, so removing from _links is allowed inside it.
    /// </summary>
    public override void Clear()
    {
        base.Clear();

        List<ComplexHierarchyLink> linksToPreserve = null;

        if (this == Object.Reference.Objects._loader)
        {
            if (Object.Reference.LinkInfo is OneToManyLinkToComplexHierarchy linkInfo)
            {
                linksToPreserve = linkInfo.GetAddedComplexLinks();
            }
        }

        lock (_lock)
        {
            if (_links != null)
            {
                foreach (ComplexHierarchyLink link in _links.ToList())
                {
                    if (linksToPreserve?.Contains(link) == true)
                    {
                        continue;
                    }

                    ClearObject(link.ChildObject);

                    _links.Remove(link);
                }
            }
        }
    }

    public override void CopyTo(ObjectLoaderBase target)
    {
        // Copies only from a loaded loader into another loader of this type.
        if (State != LoadState.Loaded || target is not LinkToComplexHierarchyLoader targetHierarchyLoader)
        {
            return;
        }

        // Each link is copied against the target's reference. SetLinks then replaces the target's
        // list and marks it Loaded.
        List<ComplexHierarchyLink> links = GetLinks().Select(x => x.CopyTo(targetHierarchyLoader.Object.Reference)).ToList();
        targetHierarchyLoader.SetLinks(links);
    }

    public override void CopyTo(System.Array array, int arrayIndex)
    {
        // Copies the child objects; nothing is copied when no links exist.
        _links?.Select(l => l.ChildObject).ToArray().CopyTo(array, arrayIndex);
    }

    /// <summary>
    /// Returns -1 for a missing list, a null item or no match. The index found matches GetLink and
    /// GetObject.
    /// </summary>
    public override int IndexOf(ReferenceObject item)
    {
        if (_links == null || item == null)
        {
            return -1;
        }

        return _links.FindIndex(link => link.ChildObject.Id == item.Id);
    }

    public override void Replace(ReferenceObject oldObject, ReferenceObject newObject)
    {
        if (_links == null)
        {
            return;
        }

        // Rewrites the links in place. The parent is checked first, so a link whose parent and
        // child both have the old id gets only its parent replaced.
        foreach (ComplexHierarchyLink link in _links)
        {
            if (link.ParentObject.Id == oldObject.Id)
            {
                link.ParentObject = newObject;
            }
            else if (link.ChildObject.Id == oldObject.Id)
            {
                link.ChildObject = newObject;
            }
        }
    }

    /// <summary>
    /// Unlike SetLinks, this leaves the load State unchanged.
    /// </summary>
    public void AddLink(ComplexHierarchyLink link)
    {
        if (_links == null)
        {
            _links = new List<ComplexHierarchyLink> { link };
        }
        else
        {
            _links.Add(link);
        }
    }

    public bool RemoveLink(ComplexHierarchyLink link)
    {
        return _links?.Remove(link) == true;
    }

    /// <summary>
    /// Returns false only when the same non-null list is passed again. The list is stored as given,
    /// not copied. Null resets through base.Clear, while a list marks the loader Loaded.
    /// </summary>
    public bool SetLinks(List<ComplexHierarchyLink> links)
    {
        if (links != null && _links == links)
        {
            return false;
        }

        _links = links;

        if (_links == null)
        {
            base.Clear();
        }
        else
        {
            State = LoadState.Loaded;
        }

        return true;
    }

    /// <summary>
    /// Returns a copy taken under the lock, so callers can iterate it while _links changes. It
    /// returns an empty list when nothing is loaded.
    /// </summary>
    public override List<ComplexHierarchyLink> GetLinks()
    {
        if (_links == null)
        {
            return new List<ComplexHierarchyLink>();
        }

        lock (_lock)
        {
            return new List<ComplexHierarchyLink>(_links);
        }
    }

    public ComplexHierarchyLink GetLink(int index)
    {
        // An index at or past the end gives null instead of throwing.
        if (_links == null || index >= _links.Count)
        {
            return null;
        }

        return _links[index];
    }

    /// <summary>
    /// Without links, returns null unless notNull asks for an empty list.
    /// </summary>
    public override List<ReferenceObject> GetObjects(bool notNull = false)
    {
        if (_links == null)
        {
            return notNull ? new List<ReferenceObject>() : null;
        }

        return _links.Select(link => link.ChildObject).ToList();
    }

    public override ReferenceObject GetObject(int index)
    {
        if (_links == null || index >= _links.Count)
        {
            return null;
        }

        return _links[index].ChildObject;
    }

    public override void AddObject(ReferenceObject @object)
    {
        // В данной загрузке для добавления состава есть отдельный метод.
    }

    /// <summary>
    /// Removal by object is not available here; RemoveLink removes by link.
    /// </summary>
    public override bool RemoveObject(ReferenceObject @object)
    {
        throw new System.NotImplementedException();
    }

    /// <summary>
    /// Objects cannot be set directly; SetLinks replaces the stored links.
    /// </summary>
    public override void SetObjects(List<ReferenceObject> objects)
    {
        throw new System.NotSupportedException();
    }
}
