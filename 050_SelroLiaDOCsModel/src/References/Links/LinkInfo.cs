/*
 * Describes one link from a master object, either a ReferenceObject or a ComplexHierarchyLink, to
 * the objects on its far side, as defined by a link ParameterGroup. The base class holds the group
 * and the master. It finds the root master by walking up through linked references until it
 * reaches one whose parameter group is a reference. Loading state, key and object storage, and
 * change tracking are left to subclasses through abstract members. Shared helpers check a
 * reference against the link's slave group, re-fetch objects from a reference by id, and load a
 * link's deleted objects through a separate LinkLoader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.ConstraintValues;
using SelroLia.DOCs.Data.Operands;
using SelroLia.DOCs.Data.SearchData;
using SelroLia.DOCs.Model.Change;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Links
{
    public abstract class LinkInfo
    {
        #region Constructors

        protected LinkInfo(ParameterGroup link, DesktopObject masterObject)
        {
            LinkGroup = link;
            Master = masterObject;
        }

        #endregion

        #region Properties

        public ParameterGroup LinkGroup { get; }

        public DesktopObject Master { get; }

        public ReferenceObject MasterObject
        {
            get { return Master as ReferenceObject; }
        }

        public ComplexHierarchyLink MasterLink
        {
            get { return Master as ComplexHierarchyLink; }
        }

        /// <summary>
        /// If the master's reference has a reference-level parameter group, the master is the root.
        /// Otherwise the walk recurses through that reference's own LinkInfo. A master that is not
        /// a ReferenceObject resolves to the hierarchy link's ParentObject.
        /// </summary>
        public ReferenceObject RootMasterObject
        {
            get
            {
                if (MasterObject != null)
                {
                    return MasterObject.Reference.ParameterGroup.IsReference ? MasterObject : MasterObject.Reference.LinkInfo.RootMasterObject;
                }

                return MasterLink.ParentObject;
            }
        }

        /// <summary>
        /// Same walk as RootMasterObject, but it returns the reference and starts from
        /// Master.Reference, so both kinds of master are covered without a type check.
        /// </summary>
        public Reference RootMasterReference
        {
            get { return Master.Reference.ParameterGroup.IsReference ? Master.Reference : Master.Reference.LinkInfo.RootMasterReference; }
        }

        public bool Swapped { get; protected set; }

        public virtual bool IsOneToOne
        {
            get { return false; }
        }

        public bool IsOneToMany
        {
            // True when either subclass flag is set. The base returns false for both, so a
            // LinkInfo that overrides neither is never one-to-many.
            get { return IsTableOneToMany || IsLinkOneToMany; }
        }

        public virtual bool IsTableOneToMany
        {
            get { return false; }
        }

        public virtual bool IsLinkOneToMany
        {
            get { return false; }
        }

        public virtual bool IsAnyReference
        {
            get { return false; }
        }

        public virtual bool IsSearchQueryLink
        {
            get { return false; }
        }

        public abstract bool IsLinkedReferenceInitialized { get; }

        public abstract bool IsLinkedObjectIdsLoaded { get; }

        public abstract bool IsEmptyLinkedObjectsId { get; }

        public abstract bool IsEmptyLinkedObjects { get; }

        public abstract bool IsModified { get; }

        /// <summary>
        /// Defaults to IsModified; subclasses may override it to widen what counts as a change.
        /// </summary>
        public virtual bool IsChanged
        {
            get { return IsModified; }
        }

        public abstract bool IsLoaded { get; }

        public virtual Reference LinkReference
        {
            get { return null; }
        }

        public abstract LoadState State { get; }

        public abstract int CountLoaded { get; }

        #endregion

        #region Methods

        public override string ToString()
        {
            return LinkGroup.ToString();
        }

        public void Clear()
        {
            Clear(true);
        }

        /// <summary>
        /// Keys are cleared before objects. The full flag only reaches ClearObjects, and the
        /// parameterless Clear passes true.
        /// </summary>
        public void Clear(bool full)
        {
            ClearKeys();
            ClearObjects(full);
        }

        internal abstract void ClearKeys();

        internal abstract void ClearObjects(bool full = true);

        public abstract bool IsObjectAdded(ReferenceObject @object);

        public abstract bool IsObjectRemoved(ReferenceObject @object);

        internal abstract void OnLinkedObjectLoaded(ReferenceObject linkedObject);

        internal virtual bool OnBeforeObjectAdded(ReferenceObject referenceObject)
        {
            return true;
        }

        internal abstract List<ReferenceObject> GetAddedObjects();

        internal abstract Reference GetReference(ReferenceDataObject dataObject);

        internal abstract void FillReferenceDataObject(ReferenceDataObject dataObject);

        internal abstract void FillComplexHierarchyLinkData(HierarchyLinkData dataObject);

        internal abstract void OnObjectDeleted(ReferenceObject referenceObject);

        internal abstract void OnObjectAdded(ReferenceObject referenceObject);

        /// <summary>
        /// Takes the reference by ref so that a null argument can be replaced. When the slave
        /// group's ReferenceInfo is static, a new reference is created from it and handed back to
        /// the caller.
        /// </summary>
        protected void ValidateReference(ref Reference reference)
        {
            if (reference == null)
            {
                ReferenceInfo referenceInfo = LinkGroup.SlaveGroup?.ReferenceInfo;

                if (referenceInfo != null && referenceInfo.IsStatic)
                {
                    reference = referenceInfo.CreateReference();
                }
            }

            // Reached when null was passed and there was no static ReferenceInfo to fill it.
            if (reference == null)
            {
                throw new ArgumentNullException(nameof(reference));
            }
            
            if (!reference.ParameterGroup.IsReference)
            {
                throw new InvalidOperationException("IsReference");
            }

            // Any-reference links accept any reference. Every other link needs the reference's Id
            // to equal the link's SlaveGroupId.
            if (!LinkGroup.IsAnyReferenceLink && LinkGroup.SlaveGroupId != reference.Id)
            {
                throw new ArgumentException(String.Format(Strings.Messages.LinkReferenceIsNotInRequiredReferenceError, reference, LinkGroup, LinkGroup.SlaveGroup), nameof(reference));
            }
        }

        /// <summary>
        /// Throws if any object is being edited, naming every such object in quotes. Otherwise it
        /// collects the ids in enumeration order, and the result comes from reference.Find rather
        /// than from the passed objects.
        /// </summary>
        protected static List<ReferenceObject> GetLoadedObjectsFromCache(Reference reference, IEnumerable<ReferenceObject> objects)
        {
            // The objects sequence is enumerated several times in this method, so a lazy sequence
            // is evaluated again on each pass.
            if (objects.Any(obj => obj.Changing))
            {
                throw new InvalidOperationException(String.Format(Strings.Messages.EditingNotSupportedForLoadingObjectsInStaticReferenceError, String.Join(", ", objects.Where(obj => obj.Changing).Select(obj => "'" + obj.ToString() + "'"))));
            }

            var ids = new List<int>(objects.TakeCapacity(4));

            foreach (ReferenceObject obj in objects)
            {
                ids.Add(obj.Id);
            }

            return reference.Find(ids, null);
        }

        /// <summary>
        /// The base copy does nothing; subclasses that hold state override it.
        /// </summary>
        internal virtual void CopyTo(LinkInfo target, CopyReferenceObjectsContext context)
        {
        }
        

        public ClassObjectCollection GetAllowedClassesToLink()
        {
            return LinkGroup.GetAllowedClassesToLink();
        }

        /// <summary>
        /// Returns an empty list unless the link reference is currently loaded through a
        /// LinkLoader. In that case a separate LinkLoader over LinkReference.Root loads with
        /// DeletedOnly set on the value returned by Clone, not on LinkReference.LoadSettings
        /// itself.
        /// </summary>
        public List<ReferenceObject> GetDeletedObjects()
        {
            if (!(LinkReference.Objects._loader is LinkLoader))
            {
                return new List<ReferenceObject>();
            }

            var loadSettings = LinkReference.LoadSettings.Clone();
            loadSettings._deletedLoadSettings = DeletedLoadSettings.DeletedOnly;
            var loader = new LinkLoader(LinkReference.Root, null);

            // The two branches differ only in the second argument: 1 for a one-to-one link, -1 for
            // all other links.
            if (LinkReference.LinkInfo.IsOneToOne)
            {
                loader.LoadNext(loadSettings, 1, 0);
            }
            else
            {
                loader.LoadNext(loadSettings, -1, 0);
            }

            return loader.GetObjects(true);
        }

        /// <summary>
        /// Async twin of GetDeletedObjects with the same steps. ConfigureAwait(false) lets the
        /// continuations run without the caller's synchronization context.
        /// </summary>
        public async ValueTask<List<ReferenceObject>> GetDeletedObjectsAsync(CancellationToken token = default)
        {
            if (!(LinkReference.Objects._loader is LinkLoader))
            {
                return new List<ReferenceObject>();
            }

            var loadSettings = LinkReference.LoadSettings.Clone();
            loadSettings._deletedLoadSettings = DeletedLoadSettings.DeletedOnly;
            var loader = new LinkLoader(LinkReference.Root, null);

            if (LinkReference.LinkInfo.IsOneToOne)
            {
                await loader.LoadNextAsync(loadSettings, 1, 0, token).ConfigureAwait(false);
            }
            else
            {
                await loader.LoadNextAsync(loadSettings, -1, 0, token).ConfigureAwait(false);
            }

            return loader.GetObjects(true);
        }

        #endregion
    }
}
