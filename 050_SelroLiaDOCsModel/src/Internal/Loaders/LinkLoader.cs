/*
 * Loads the objects linked to a master object through one link group by asking the server for the
 * linked objects, or their count, with the master's id and the link group id. It extends
 * ObjectLoader. The sync and async versions of the reader, count and settings methods mirror each
 * other, so a change to one must be made to the other. The load-next and chunk methods call the
 * base first and then may reorder the loaded list by id. Objects added to the link locally are
 * kept across Clear and appended in SetObjects. When this loader is the one held by the
 * reference's object list, a nested converter takes the link table from the data set and hands it
 * to a one-to-many link.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.Internal.Loaders
{
    internal class LinkLoader : ObjectLoader
    {
        public LinkLoader(Reference.RootReferenceObject @object, LoadSettingsFilter filter)
            : base(@object, filter, true)
        { }

        /// <summary>
        /// When set, GetLinkGroupId sends the negated group id, so group 7 is sent to the server as
        /// -7.
        /// </summary>
        public bool Swapped { get; set; }

        /// <summary>
        /// Uses the master object's base id, then the master hierarchy link id. It yields 0 when
        /// both are absent, which every reader and count method treats as nothing to load.
        /// </summary>
        private int MasterId => Object.MasterObject?._baseObject.Id
            ?? Object.MasterHierarchyLink?.Id
            ?? 0;

        private int GetLinkGroupId()
        {
            int value = Object.Reference.LinkInfo.LinkGroup.Id;

            return Swapped ? -value : value;
        }

        protected override ResponseReader<DynamicDataSet> GetReader(ObjectLoadSettings settings, ClientCallContext context = null)
        {
            // With no master there is nothing to query, so no server call is made and no reader is
            // returned.
            if (MasterId == 0)
                return null;

            return Object.Reference.Connection.Server.GetLinkedObjects(Object.Reference.Id, false, settings, new int[] { MasterId }, new List<int> { GetLinkGroupId() }, context);
        }
        protected override ValueTask<ResponseReader<DynamicDataSet>> GetReaderAsync(ObjectLoadSettings settings, ClientCallContext context = null)
        {
            // default here is a completed ValueTask whose result is null, matching the synchronous
            // version.
            if (MasterId == 0)
                return default;

            return Object.Reference.Connection.Server.GetLinkedObjectsAsync(Object.Reference.Id, false, settings, new int[] { MasterId }, new List<int> { GetLinkGroupId() }, context);
        }

        protected override int LoadCount(ObjectLoadSettings settings)
        {
            if (MasterId == 0)
                return 0;

            return Object.Reference.Connection.Server.GetLinkedObjectsCount(Object.Reference.Id, false, settings, new int[] { MasterId }, new List<int> { GetLinkGroupId() });
        }
        protected override ValueTask<int> LoadCountAsync(ObjectLoadSettings settings, CancellationToken token)
        {
            // default completes with a count of 0, the same as LoadCount.
            if (MasterId == 0)
                return default;

            return Object.Reference.Connection.Server.GetLinkedObjectsCountAsync(Object.Reference.Id, false, settings, new int[] { MasterId }, new List<int> { GetLinkGroupId() }, token);
        }

        protected override ObjectLoadSettings CreateLoadSettings(LoadSettings loadSettings, int count, int offset)
        {
            var result = base.CreateLoadSettings(loadSettings, count, offset);

            // A deleted master switches loading of deleted links off, unless the caller explicitly
            // asked for deleted objects to be loaded.
            if (result.LoadDeleted != DeletedLoadSettings.Load && Object.MasterObject?._baseObject.ObjectInfo.Deleted == true)
                result.LoadDeleted = DeletedLoadSettings.NotLoad;

            if (loadSettings._prototypeMode)
                result.AddState(ReferenceDataObject.States.Normal);

            // Partial state is requested only when the master is a ReferenceObject that is itself
            // partial or has a prototype.
            if (Object.MasterObject is ReferenceObject)
            {
                if (Object.MasterObject._baseObject.ObjectInfo.Partial || Object.MasterObject.Prototype != null)
                    result.AddState(ReferenceDataObject.States.Partial);
            }

            if (Object.MasterObject?.IsPrototype == true)
                result.AddState(ReferenceDataObject.States.Prototype);

            return result;
        }
        protected override async ValueTask<ObjectLoadSettings> CreateLoadSettingsAsync(LoadSettings loadSettings, int count, int offset, CancellationToken token)
        {
            // Applies the same adjustments as CreateLoadSettings, in the same order.
            var result = await base.CreateLoadSettingsAsync(loadSettings, count, offset, token).ConfigureAwait(false);

            if (result.LoadDeleted != DeletedLoadSettings.Load && Object.MasterObject?._baseObject.ObjectInfo.Deleted == true)
                result.LoadDeleted = DeletedLoadSettings.NotLoad;

            if (loadSettings._prototypeMode)
                result.AddState(ReferenceDataObject.States.Normal);

            if (Object.MasterObject is ReferenceObject)
            {
                if (Object.MasterObject._baseObject.ObjectInfo.Partial || Object.MasterObject.Prototype != null)
                    result.AddState(ReferenceDataObject.States.Partial);
            }

            if (Object.MasterObject?.IsPrototype == true)
                result.AddState(ReferenceDataObject.States.Prototype);

            return result;
        }

        public override void Clear()
        {
            // Link keys are cleared before anything else, so the next load starts without them.
            Object.Reference.LinkInfo.ClearKeys();

            List<ReferenceObject> newObjects = null;
            // Only the loader held by the reference's object list preserves locally added objects.
            // Of those, it keeps the ones still changing or whose version is current.
            if (this == Object.Reference.Objects._loader)
            {
                var added = Object.Reference.LinkInfo.GetAddedObjects();
                newObjects = added?.Where(obj => obj.Changing || obj.CheckIsObjectVersionActual()).ToList();
            }

            base.Clear();

            // Assigned after base.Clear so the base reset does not discard the kept objects. It
            // stays null when this is not the main loader or nothing was added.
            _objects = newObjects;
        }

        public override bool CheckLoadedOnAdd => false;

        protected override ObjectConverter CreateConverter(LoadSettings loadSettings, CancellationToken token = default)
        {
            // The link-aware converter is used only by the main loader; any other loader converts
            // rows the base way.
            return this == Object.Reference.Objects._loader ? new Converter(Object, loadSettings, token) : base.CreateConverter(loadSettings, token);
        }

        /// <summary>
        /// The caller's list is modified in place: locally added objects are appended to it before
        /// it becomes the loaded list.
        /// </summary>
        public void SetObjects(List<ReferenceObject> objects, bool isPartialLoad)
        {
            lock (_syncRoot)
            {
                var linkInfo = Object.Reference.LinkInfo;

                var added = linkInfo.GetAddedObjects();
                if (!added.IsNullOrEmpty())
                    objects.AddRange(added);

                // A one-to-one link holding at least one object is marked fully loaded even when
                // the caller reports a partial load.
                if (isPartialLoad && linkInfo.IsOneToOne && objects.Count >= 1)
                    isPartialLoad = false;

                _objects = objects;
                State = isPartialLoad ? LoadState.PartLoaded : LoadState.Loaded;
            }
        }

        protected override bool CheckStateObjectLoad(ObjectConverter converter, int count)
        {
            // For link-to-one groups the state check always passes, without consulting the base
            // check.
            if (Object.Reference.LinkInfo.LinkGroup.IsLinkToOne)
                return true;

            return base.CheckStateObjectLoad(converter, count);
        }

        public override void LoadNext(LoadSettings loadSettings, int count, int offset = 0)
        {
            base.LoadNext(loadSettings, count, offset);
            // Sorting happens only after the base has finished loading the page.
            Sort(loadSettings);
        }
        public override async ValueTask LoadNextAsync(LoadSettings loadSettings, int count, int offset = 0, CancellationToken token = default)
        {
            await base.LoadNextAsync(loadSettings, count, offset, token).ConfigureAwait(false);
            Sort(loadSettings);
        }

        public override void LoadChunk(System.Action<ChunkObjectsArgs> onPartLoaded, LoadSettings loadSettings, int count, int offset = 0)
        {
            base.LoadChunk(onPartLoaded, loadSettings, count, offset);
            Sort(loadSettings);
        }
        public override async IAsyncEnumerable<ChunkObjectsArgs> LoadChunkAsync(LoadSettings loadSettings, int count, int offset = 0, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken token = default)
        {
            await foreach (var chunkObjects in base.LoadChunkAsync(loadSettings, count, offset, token).ConfigureAwait(false))
                yield return chunkObjects;

            // Code after the loop runs only if the caller enumerates every chunk, so stopping
            // early skips the sort.
            Sort(loadSettings);
        }

        /// <summary>
        /// Reorders by id only when something is loaded, no sort fields were requested and locally
        /// added objects exist. For example, loaded ids 5 and 9 with an added 7 at the end become
        /// 5, 7, 9.
        /// </summary>
        private void Sort(LoadSettings loadSettings)
        {
            if (State == LoadState.NotLoaded)
                return;

            if (_objects.IsNullOrEmpty() || loadSettings.SortFields.Count > 0 || Object.Reference.LinkInfo.GetAddedObjects().IsNullOrEmpty())
                return;

            _objects.Sort((first, second) => first.Id.CompareTo(second.Id));
        }
        
        /// <summary>
        /// Treats the link table in the server response as metadata rather than as objects, and
        /// filters out loaded objects the link has removed.
        /// </summary>
        private class Converter : ObjectConverter
        {
            public Converter(ReferenceObject parentObject, LoadSettings loadSettings, CancellationToken token)
                : base(parentObject, loadSettings, token)
            { }

            public DynamicDataTable LinksTable { get; private set; }

            protected override List<ReferenceObject> Convert(DynamicDataSet part)
            {
                // ConvertCore returns null for any part other than the link table, so those parts
                // fall through to the base conversion.
                return ConvertCore(part) ?? base.Convert(part);
            }
            protected override async ValueTask<List<ReferenceObject>> ConvertAsync(DynamicDataSet part)
            {
                return ConvertCore(part) ?? await base.ConvertAsync(part).ConfigureAwait(false);
            }

            private List<ReferenceObject> ConvertCore(DynamicDataSet part)
            {
                // The link table part produces no objects. It is stored and, for a one-to-many
                // link, given to the link as context, and then an empty list is returned.
                if (part.Name == SystemDataSetTables.LinkDataTable)
                {
                    LinksTable = part.Find(SystemDataSetTables.LinkDataTable);
                    if (LinksTable != null && _parentObject.Reference.LinkInfo.IsOneToMany)
                        ((OneToManyLink)_parentObject.Reference.LinkInfo).SetContext(LinksTable);

                    return new List<ReferenceObject>();
                }

                return null;
            }

            protected override bool OnLoaded(ReferenceObject @object)
            {
                var linkInfo = _parentObject.Reference.LinkInfo;
                // Every loaded object is reported to the link before the keep decision is made.
                linkInfo.OnLinkedObjectLoaded(@object);

                // Returns true when the link is one-to-one, or when the link has not marked the
                // object as removed.
                return linkInfo.IsOneToOne || !linkInfo.IsObjectRemoved(@object);
            }
        }
    }
}
