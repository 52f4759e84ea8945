using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Desktop;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.ObjectsInstances;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Settings;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings.Messages;

namespace SelroLia.DOCs.Model.References
{
    public partial class ReferenceObject : DesktopObject
    {
        /// <summary>
        /// This collects the objects whose parents or children must be loaded before the operation.
        /// The rules mirror the walk in OnDesktopOperation, so the relatives it will visit are
        /// loaded in batches ahead of time.
        /// </summary>
        internal override void OnDesktopOperationLoad(
            Dictionary<Reference, List<ReferenceObject>> loadingParents,
            Dictionary<Reference, List<ReferenceObject>> loadingChildren,
            DesktopOperationInfo info)
        {
            switch (info.Type)
            {
                case DesktopOperationType.CheckOutForDelete:
                {
                    if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
                        AddInChildrenLoadingList(loadingChildren);
                    break;
                }
                case DesktopOperationType.CheckIn:
                {
                    switch (Reference.ParameterGroup.HierarchyType)
                    {
                        case ReferenceHierarchyType.Simple:
                        {
                            if (LockState == ReferenceObjectLockState.CheckedOutForDelete)
                                AddInChildrenLoadingList(loadingChildren);
                            else
                                AddInParentsLoadingList(loadingParents);
                            break;
                        }
                        // Complex hierarchies need their children at check-in only when the object
                        // is not being deleted.
                        case ReferenceHierarchyType.Complex when LockState != ReferenceObjectLockState.CheckedOutForDelete:
                            AddInChildrenLoadingList(loadingChildren);
                            break;
                    }
                    break;
                }
                case DesktopOperationType.UndoCheckOut:
                {
                    // Partial objects and non-Simple hierarchies need no relatives loaded for an
                    // undo.
                    if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple && !IsPartial)
                    {
                        switch (LockState)
                        {
                            case ReferenceObjectLockState.CheckedOutForAdd:
                                AddInChildrenLoadingList(loadingChildren);
                                break;

                            case ReferenceObjectLockState.CheckedOutForDelete:
                                AddInParentsLoadingList(loadingParents);
                                break;
                        }
                    }
                    break;
                }
                case DesktopOperationType.Restore:
                {
                    if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
                        AddInParentsLoadingList(loadingParents);
                    break;
                }
            }
        }

        private void AddInParentsLoadingList(Dictionary<Reference, List<ReferenceObject>> loadingParents)
        {
            // Objects whose parents are already loaded are not listed. The lists are grouped per
            // Reference so each reference can load them in one batch.
            if (IsParentLoaded)
                return;

            if (!loadingParents.TryGetValue(Reference, out var list))
                loadingParents.Add(Reference, list = new List<ReferenceObject>());

            list.Add(this);
        }

        private void AddInChildrenLoadingList(Dictionary<Reference, List<ReferenceObject>> loadingChildren)
        {
            // Objects with no children, or with children already loaded, are skipped.
            if (!HasChildren || IsChildrenLoaded)
                return;

            if (!loadingChildren.TryGetValue(Reference, out var list))
                loadingChildren.Add(Reference, list = new List<ReferenceObject>());

            list.Add(this);
        }

        internal override DesktopOperationItem OnDesktopOperation(
            DesktopOperationInfo info,
            DesktopOperationItem parent,
            bool ignoreMultipleEntry = false)
        {
            // A copy that is no longer current cannot take part in a desktop operation.
            if (IsNotActual)
                throw new EditNotActualCopyOfObjectException();

            Reference.CheckLicense(Class, true);

            // A null from the base means this object is not processed, for example when it is
            // already in the operation, so neither it nor any relatives are walked.
            var item = base.OnDesktopOperation(info, parent, ignoreMultipleEntry);

            if (item == null)
                return null;

            switch (info.Type)
            {
                case DesktopOperationType.CheckOutForDelete:
                {
                    // Checking out a Simple-hierarchy object for delete also checks out its
                    // children, except those already checked out for delete. Each child recurses
                    // down its own subtree.
                    if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple && HasChildren)
                    {
                        foreach (var child in Children)
                            if (child.LockState != ReferenceObjectLockState.CheckedOutForDelete)
                                child.OnDesktopOperation(info, item);
                    }
                    break;
                }
                case DesktopOperationType.CheckIn:
                {
                    // Uniqueness is checked for the root item of the operation or for an item not
                    // yet recorded in info. Items reached through recursion are not checked twice.
                    if (parent == null || !info.Contains(item))
                        _baseObject.CheckUnique(true, false);

                    if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
                    {
                        if (LockState == ReferenceObjectLockState.CheckedOutForDelete)
                        {
                            if (HasChildren)
                            {
                                foreach (var child in Children)
                                {
                                    // Before a deleted parent is checked in, each child must
                                    // itself be checked out, unless it is already marked for
                                    // delete or sits in the recycle bin. Every child is then
                                    // passed on with the same check-in.
                                    if (child.LockState != ReferenceObjectLockState.CheckedOutForDelete && !child.IsInRecycleBin)
                                        child.CheckOut(true);

                                    child.OnDesktopOperation(info, item);
                                }
                            }
                        }
                        else if (Parent is { LockState: ReferenceObjectLockState.CheckedOutForAdd } parentObject)
                        {
                            parentObject.OnDesktopOperation(info, item);
                        }
                    }
                    break;
                }
                case DesktopOperationType.UndoCheckOut:
                {
                    if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple && !IsPartial)
                    {
                        switch (LockState)
                        {
                            // Undoing an add also undoes it for all children, since they cannot
                            // remain without the new parent.
                            case ReferenceObjectLockState.CheckedOutForAdd:
                            {
                                if (HasChildren)
                                {
                                    foreach (var child in Children)
                                        child.OnDesktopOperation(info, item);
                                }
                                break;
                            }
                            case ReferenceObjectLockState.CheckedOutForDelete:
                            {
                                // Undoing a delete also undoes it on a parent that is checked out
                                // for delete, so the restored object does not stay under a parent
                                // marked for deletion.
                                if (Parent is { LockState: ReferenceObjectLockState.CheckedOutForDelete } parentObject)
                                    parentObject.OnDesktopOperation(info, item);
                                break;
                            }
                        }
                    }
                    break;
                }

                case DesktopOperationType.Restore:
                {
                    // Restoring a Simple-hierarchy object also restores a deleted parent, so the
                    // object comes back with its chain of parents.
                    if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple && Parent is { _baseObject.ObjectInfo: {Deleted: true} } parentObject)
                        parentObject.OnDesktopOperation(info, item);
                    break;
                }
            }

            return item;
        }

        /// <summary>
        /// Creates a copy of an object.
        /// </summary>
        /// <returns>Копия объекта.</returns>
        public ReferenceObject CreateCopy()
        {
            return CreateCopy(null, Parent);
        }

        public ReferenceObject CreateCopy(ClassObject newClass)
        {
            return CreateCopy(newClass, Parent);
        }

        public ReferenceObject CreateCopy(ClassObject newClass, ReferenceObject parentObject, IEnumerable<Guid> skip = null, bool loadLinks = true,
            bool copyLinks = true)
        {
            // Validation runs against the new class when one is given, else against the current
            // class, before anything is created.
            Reference.ValidateNewReferenceObject(this, parentObject, newClass ?? Class);

            // The skip list becomes a HashSet so membership checks stay cheap. A null skip list
            // stays null.
            return CreateCopyImplementation(newClass, parentObject, skip?.ToHashSet(), loadLinks, false, copyLinks);
        }

        /// <summary>
        /// Creates an object copy target with a table link.
        /// </summary>
        public ReferenceObject CreateCopy(OneToManyTable destLink)
        {
            // Links are loaded and copied, and the copy is not for a revision.
            return CreateCopy(null, destLink, null, null, true, false, true);
        }


        public ReferenceObject CreateCopy(ClassObject newClass, OneToManyTable destLink, IEnumerable<Guid> skip = null, CopyReferenceObjectsContext context = null,
            bool loadLinks = true, bool forRevision = false, bool copyLinks = true)
        {
            if (destLink == null)
                throw new ArgumentNullException(nameof(destLink));

            // Copying into a table link needs the link group to equal this object's relation.
            // Otherwise this throws with both names.
            if (Reference.ParameterGroup != destLink.LinkGroup)
            {
                throw new InvalidOperationException(string.Format(Strings.CantCopyObjectError,
                    Reference.ParameterGroup, destLink.LinkGroup));
            }

            // The master object of the target link must allow changes before any copy is created.
            destLink.MasterObject.ValidateChanging();

            if (newClass == null)
                newClass = Class;
            else if (newClass != Class)
                ValidateClassObject(newClass);

            // A null instance means the link reference does not support the class, and this is
            // reported as an argument error on newClass.
            var copy = destLink.LinkReference.CreateInstanceOfReferenceObject(newClass) ??
                throw new ArgumentException(string.Format(Strings.ClassObjectIsNotSupportedError, newClass), nameof(newClass));

            if (context == null)
                context = new CopyReferenceObjectsContext(skip);

            copy.Class = newClass;

            // Parameters are copied before links, and AfterInitialize runs last so it sees the
            // fully filled copy.
            CopyToNew(copy, context, null, forRevision);

            if (copyLinks)
                CopyLinks(copy, context, loadLinks);

            copy.AfterInitialize(destLink.LinkReference.Root, this, true, forRevision);

            return copy;
        }


        /// <summary>
        /// Creates a full copy of the object with setting identifiers.
        /// </summary>
        /// <param name="linkIds">Link identifiers to be copied.</param>
        /// <param name="classObject">The object class that will be created. Not required.</param>
        /// <param name="parentObject">The parent object. Not required.</param>
        public ReferenceObject CreateFullCopy(IEnumerable<Guid> linkIds, ClassObject classObject = null, ReferenceObject parentObject = null)
        {
            // The full copy is done by a new FullCopyManager for each call, so no state is kept
            // between calls.
            var manager = new FullCopyManager(linkIds, classObject, parentObject);

            return manager.CreateCopy(this, Reference);
        }

        internal ReferenceObject Clone()
        {
            // A null instance is treated as a failure, never returned.
            var copy = Reference.CreateInstanceOfReferenceObject(Class) ??
                       throw new InvalidOperationException(nameof(Reference.CreateInstanceOfReferenceObject));

            CopyTo(copy);

            return copy;
        }

        public ReferenceObject CopyAllTo(Reference reference)
        {
            // This copies everything: it refreshes an existing cached target, copies full links,
            // and copies the loaded hierarchy.
            return CopyTo(reference, CopyToOptions.UpdateIfFromCache | CopyToOptions.CopyLinks | CopyToOptions.CopyHierarchy);
        }

        internal virtual ReferenceObject CopyTo(Reference reference, CopyToOptions options = CopyToOptions.None, CopyReferenceObjectsContext context = null)
        {
            // Both references must share the same relation Guid, even across connections.
            // Otherwise this throws before anything is copied.
            CheckReferenceForCopy(reference);

            // Если один и тот же справочник, то ничего делать не надо.
            if (Reference == reference)
                return this;

            // Далее, по идее, это справочник из другой БД. Но тут все равно таких проверок не выполняется.

            // Ищем в кэше объект с таким же ID
            bool isNew = false;
            var id = Id;
            // An Id of zero or less is never looked up in the cache, so such an object always gets
            // a fresh instance.
            if (id <= 0 || !reference.Cache.TryGetObject(id, out var dest))
            {
                isNew = true;
                dest = reference.CreateInstanceOfReferenceObject(Class) ??
                       throw new InvalidOperationException(nameof(reference.CreateInstanceOfReferenceObject));
            }

            // An object already in the target cache is returned unchanged unless the caller asked
            // for an update. It is also returned unchanged when the cached copy is new but this
            // object is not, so its unsaved local state is not overwritten by stored data.
            if (!isNew && (!options.HasFlag(CopyToOptions.UpdateIfFromCache) || dest.IsNew && !IsNew))
                return dest;

            // Предварительно подставляем класс
            dest.Class = Class;

            CopyBaseDataTo(dest);

            if (options.HasFlag(CopyToOptions.CopyLinks))
                CopyLinksTo(dest);
            else if (options.HasFlag(CopyToOptions.CopyLightLinks))
                LightCopyLinksTo(dest);

            if (isNew)
            {
                // Only objects with a positive Id are added to the target cache. A fresh copy with
                // Id 0 stays out of it, matching the lookup rule above.
                if (id > 0)
                {
                    var isLinkOneToMany = reference.LinkInfo?.IsTableOneToMany ?? false;
                    reference.Cache.Add(dest, isLinkOneToMany);
                }
            }

            if (!options.HasFlag(CopyToOptions.CopyHierarchy))
                return dest;

            // When the hierarchy type is the enum's default value, there is no parent or child
            // graph to walk, so only this object is copied.
            if (Reference.ParameterGroup.HierarchyType == default(ReferenceHierarchyType))
                return dest;

            // This collects every object reachable through children and parent collections that
            // are already loaded, visiting each Id once. Collections that are not loaded are not
            // followed, so nothing is fetched from the server here.
            var nodes =
                (from x in this.FlattenManyUnique(x => new[]
                    {
                        x._children,
                        x._parents
                    }.Where(y => y?.State == LoadState.Loaded), x => x.Id)
                    select x).ToArray();

            // Each node is copied with CopyLinks only. CopyHierarchy is not passed, so this call
            // does not walk the graph again. Duplicate Ids cannot occur because the flatten step
            // above is unique by Id.
            var copiedObjects = nodes.ToDictionary(x => x.Id, x => x.CopyTo(reference, CopyToOptions.CopyLinks));

            // Hierarchy collections are copied only after every node has a copy, so each
            // copiedObjects lookup finds its entry.
            nodes.ForEach(x => x._children?.CopyTo(copiedObjects[x.Id].Children));
            nodes.ForEach(x => x._parents?.CopyTo(copiedObjects[x.Id].Parents));

            return dest;
        }

        internal ReferenceObject CopyTo(Reference reference, bool skipLinks)
        {
            // UpdateIfFromCache is always on, so an existing cached target gets this object's
            // data.
            var options = CopyToOptions.UpdateIfFromCache;
            if (!skipLinks)
                options |= CopyToOptions.CopyLinks;

            return CopyTo(reference, options);
        }

        internal ReferenceObject LightCopyTo(Reference reference, bool skipLightLinks)
        {
            var options = CopyToOptions.UpdateIfFromCache;

            // Light links are copied only when not skipped. Full links are never copied through
            // this path.
            if (!skipLightLinks)
                options |= CopyToOptions.CopyLightLinks;

            return CopyTo(reference, options);
        }

        private void CheckReferenceForCopy(Reference reference)
        {
            if (Reference.ParameterGroup.Guid != reference.ParameterGroup.Guid)
            {
                throw new ArgumentException(Strings.ReferenceCopyToDifferentReferenceError.FormatWith(
                    Reference.ParameterGroup.Name, reference.ParameterGroup.Name));
            }
        }

        internal void CopyTo(ReferenceObject ro)
        {
            CheckReferenceForCopy(ro.Reference);

            CopyBaseDataTo(ro);
            CopyLinksTo(ro);
        }

        /// <summary>
        /// A null _links field is mirrored as null on the target, so links stay unloaded there
        /// instead of becoming an empty set.
        /// </summary>
        private void CopyLinksTo(ReferenceObject ro)
        {
            if (_links == null)
            {
                ro._links = null;
            }
            else
            {
                // Reading Links on the target here may create its collection before the copy.
                Links.CopyTo(ro.Links, null);
            }
        }

        private void LightCopyLinksTo(ReferenceObject ro)
        {
            if (_links == null)
            {
                ro._links = null;
            }
            else
            {
                Links.LinksLightCopyTo(ro.Links);
            }
        }

        private void CopyBaseDataTo(ReferenceObject ro)
        {
            // The class is resolved in the target reference first without and then with the extra
            // flag. The second call is reached only when the first returned null, and an already
            // set class is never replaced.
            ro.Class ??= ro.Reference.GetActualClassObject(Class);
            ro.Class ??= ro.Reference.GetActualClassObject(Class, true);

            // ObjectInfo and RevisionInfo are cloned rather than shared, so later edits on one
            // object do not show on the other.
            ro._baseObject.ObjectInfo = _baseObject.ObjectInfo.Clone();

            ro._baseObject.IsAdded = _baseObject.IsAdded;
            ro._baseObject.IsDeleted = _baseObject.IsDeleted;
            ro._baseObject.IsModified = _baseObject.IsModified;

            if (Reference.ParameterGroup.SupportsRevisions)
                ro._baseObject.RevisionInfo = _baseObject.RevisionInfo.Clone();

            var roParameterValues = ro.ParameterValues;

            // Only loaded, non-system parameters are transferred. The modified flag is copied
            // across so the target still reports the same pending changes.
            foreach (var parameter in ParameterValues.Container.GetLoaded())
            {
                if (!parameter.ParameterInfo.IsSystem)
                {
                    var roParameter = roParameterValues.UpdateParameter(parameter);

                    if (roParameter != null && parameter.IsModified)
                        roParameter.SetModified(true);
                }
            }

            // Within the same reference the parent and the hierarchy lists carry over as they are.
            // Across references a missing parent falls back to the target root so the copy is
            // never left without a parent.
            if (Reference == ro.Reference)
            {
                ro._baseObject.Parent = _baseObject.Parent;

                _parents?.CopyTo(ro.Parents);
                _children?.CopyTo(ro.Children);
            }
            else if (ro._baseObject.Parent == null)
            {
                ro._baseObject.Parent = ro.Reference.Root;
            }
        }

        public void Refresh(ReferenceObject source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            // Refresh accepts only an object equal to this one, never a different object.
            if (source != this)
                throw new ArgumentException(Strings.WrongRefreshCurrentObjectByAnotherObject, nameof(source));

            // An object not under edit cannot take data from one that is under edit.
            if (source.Changing && !Changing)
                throw new ArgumentException(Strings.WrongRefreshNotEditingObjectByEditingObject, nameof(source));

            if (source.Class != Class)
                throw new ArgumentException(Strings.ClassesOfObjectsAreNotEquals, nameof(source));

            if (!ReferenceEquals(this, source))
                source.CopyTo(this);
        }

        internal void CopyToNew(ReferenceObject ro, CopyReferenceObjectsContext context, ReferenceObject newObjectParent, bool forRevision = false)
        {
            ro.Class ??= ro.Reference.GetActualClassObject(Class);

            context.RaiseProcess($"{Texts.CopyingParametersText} {{0}}", this);

            Reference.CheckLicense(ro.Class, true);

            // The source is reloaded at most once. reload starts true for an object being edited,
            // so its in-memory edits are never discarded by TryReload.
            var reload = Changing;

            // The copy is initialized as a new object under newObjectParent. Only the order and,
            // in some cases, the owner are taken from the source's ObjectInfo.
            ro._baseObject.Initialize(newObjectParent, null);
            ro._baseObject.ObjectInfo.Order = _baseObject.ObjectInfo.Order;
            // The owner is carried over only when a design context is set, the copy is not for a
            // revision, and the source's super object is not a prototype.
            if (ro._baseObject.ObjectInfo.DesignContextId > 0 && !forRevision && !_baseObject.SuperObject.IsPrototype)
                ro._baseObject.ObjectInfo.OwnerId = _baseObject.ObjectInfo.OwnerId;
            ro._baseObject.IsModified = true;

            var roParameterValues = ro.ParameterValues;
            var roAvailableParameters = roParameterValues.AvailableParameters;

            // Убедимся, что все параметры загружены.
            ParameterValues.LoadParameters(ParameterValues.AvailableParameters.Select(p => p.Id).ToArray());

            foreach (var parameter in ParameterValues.AvailableParameters)
            {
                // System parameters, parameters excluded by the context, and parameters refused by
                // the CanCopy override are never copied.
                if (parameter.IsSystem || context.SkipCopy(parameter) || !CanCopy(parameter))
                    continue;

                var availabled = roAvailableParameters.GetActualParameterInfo(parameter);

                // When the class changes, parameters the new class does not offer are skipped
                // instead of failing.
                if (Class != ro.Class && !roAvailableParameters.Contains(availabled))
                    continue;

                if (!reload && !ParameterValues.IsLoaded(parameter))
                {
                    TryReload();
                    reload = true;
                }

                var origParameter = ParameterValues.GetParameter(parameter.Guid);

                if (origParameter != null)
                    roParameterValues.UpdateParameter(origParameter)?.SetModified(true);
            }
        }

        internal void CopyLinks(ReferenceObject ro, CopyReferenceObjectsContext context, bool load)
        {
            context?.RaiseProcess($"{Texts.CopyingLinksPrepareText} {{0}}", this);

            if (load)
            {
                // Load settings come from the target class. Only the links that class needs are
                // filled before Links.CopyTo.
                var settings = new LoadSettings(Reference.ParameterGroup);
                ro.Class.FillLoadSettings(settings, context);

                Links.Fill(settings, true);
            }

            Links.CopyTo(ro.Links, context);
        }

        /// <summary>
        /// If the parameter can be copied, then method should return <see langword="true"/>. Otherwise it should return <see langword="false"/>
        /// </summary>
        /// <param name="parameter">The parameter to be checked.</param>
        /// <returns><see langword="true">"True</see>If the parameter can be copied; otherwise, returns <see langword="false"/>.</returns>
        public virtual bool CanCopy(ParameterInfo parameter)
        {
            return true;
        }

        /// <summary>
        /// If the relation can be copied, then method should return <see langword="true"/>. Otherwise it should return <see langword="false"/>
        /// </summary>
        /// <param name="relation">The relation to be checked.</param>
        /// <returns><see langword="true"/> If the relation can be copied; otherwise, returns <see langword="false"/>.</returns>
        public virtual bool CanCopy(ParameterGroup relation)
        {
            return true;
        }

        public override bool BelongsToConfigurationSettings()
        {
            var reference = Reference;
            var relation = reference.ParameterGroup;

            // Если справочник не зависит от конфигурации, то
            // связанный объект попадает в условия выборки.

            if (!relation.SupportsConfigurationSettings || relation.HierarchyType == ReferenceHierarchyType.Complex)
                return true;

            // The filter is disposed after it is matched.
            using (var filter = new Filter(relation))
            {
                reference.ConfigurationSettings.AppendToFilter(filter, (ParameterGroup) null);

                return filter.Match(this);
            }
        }

        /// <summary>
        /// Defines whether there are references to this object in another objects.
        /// </summary>
        /// <param name="relations">The collection of the identifiers of relations.</param>
        public bool HasLinkedObjects(ICollection<Guid> relations, bool loadDeleted = false)
        {
            return HasLinkedObjectsGeneric(relations, t => Links.ToOne.Find(t),
                t => Links.ToMany.Find(t), loadDeleted);
        }

        /// <summary>
        /// Defines whether there are references to this object in another objects.
        /// </summary>
        /// <param name="relations">The collection of the identifiers of relations.</param>
        public bool HasLinkedObjects(ICollection<int> relations, bool loadDeleted = false)
        {
            return HasLinkedObjectsGeneric(relations, t => Links.ToOne.Find(t),
                t => Links.ToMany.Find(t), loadDeleted);
        }

        /// <summary>
        /// Defines whether there are references to this object in another objects.
        /// </summary>
        /// <param name="relations">The collection of the identifiers of relations.</param>
        public bool HasLinkedObjects(ICollection<ParameterGroup> relations, bool loadDeleted = false)
        {
            return HasLinkedObjectsGeneric(relations, t => Links.ToOne.Find(t),
                t => Links.ToMany.Find(t), loadDeleted);
        }

        private bool HasLinkedObjectsGeneric<T>(ICollection<T> relations,
            Func<T, OneToOneLink> funcGetLinkToOne,
            Func<T, OneToManyRelation> funcGetOneToManyRelation, bool loadDeleted = false)
        {
            if (relations == null)
                throw new ArgumentNullException(nameof(relations));

            // An empty collection returns false without contacting the server. A null collection
            // throws.
            if (relations.Count == 0)
                return false;

            var ids = new List<int>();

            foreach (var relation in relations)
            {
                var link = funcGetLinkToOne.Invoke(relation);

                if (link != null)
                {
                    // A loaded link is answered locally. A nonzero count means true, and zero
                    // moves on to the next relation.
                    if (link.IsLoaded)
                    {
                        if (link.LinkReference.Objects.CountLoaded > 0)
                        {
                            return true;
                        }
                        continue;
                    }

                    // Relations that are not loaded are gathered and sent in a single server
                    // request at the end. Relations found in neither list are ignored.
                    ids.Add(link.LinkGroup.Id);
                    continue;
                }

                var oneToManyRelation = funcGetOneToManyRelation.Invoke(relation);

                if (oneToManyRelation != null)
                {
                    if (oneToManyRelation.State == LoadState.Loaded)
                    {
                        if (oneToManyRelation.LinkReference.Objects.CountLoaded > 0)
                        {
                            return true;
                        }
                        continue;
                    }

                    ids.Add(oneToManyRelation.LinkGroup.Id);
                }
            }

            // If every requested relation was loaded and empty, the result is false with no server
            // request.
            if (ids.Count == 0)
                return false;

            return Reference.Connection.Server.ObjectHasLink(Reference.Id, Id, loadDeleted, ids);
        }

        /// <summary>
        /// Searches the relation by the GUID.
        /// </summary>
        /// <param name="groupGuid">Guid number of the searched relation.</param>
        /// <returns>Relation, or <see langword="null" />, if this there is no relation.</returns>
        public sealed override ParameterGroup FindRelation(Guid groupGuid)
        {
            return Class.FindRelation(groupGuid);
        }

        public sealed override bool ContainsRelation(int groupId)
        {
            // The cast exists to reach the Contains overload that takes an Id.
            return ((DomainObjectCollection<ParameterGroup>)Class.GetRelations()).Contains(groupId);
        }

        /// <summary>
        /// Gets the value of this object in accordance with the specified path.
        /// </summary>
        /// <param name="path">The path used to receive the value.</param>
        /// <param name="throwOnError"><see langword="True"/> to throw an exception in case of an error; otherwise false.</param>
        /// <returns>The value of this object in accordance with the specified path,
        /// or <see cref="ObjectValue.Null"/> in case of an error wheres <paramref name="throwOnError"/>
        /// equals <see langword="false"/>.</returns>
        public ObjectValue GetObjectValue(string path, bool throwOnError = false)
        {
            return GetObjectValue(path, null, null, throwOnError);
        }

        /// <summary>
        /// Gets the value of this object in accordance with the specified settings and the specified path.
        /// </summary>
        /// <param name="path">The path used to receive the value.</param>
        /// <param name="settings">The calculation options.</param>
        /// <param name="throwOnError"><see langword="True"/> to throw an exception in case of an error; otherwise false.</param>
        /// <returns>The value of this object in accordance with the settings and the specified path,
        /// or <see cref="ObjectValue.Null"/> in case of an error wheres <paramref name="throwOnError"/>
        /// equals <see langword="false"/>.</returns>
        public ObjectValue GetObjectValue(string path, PathCalculationSettings settings, bool throwOnError = false)
        {
            return GetObjectValue(path, settings, null, throwOnError);
        }

        /// <summary>
        /// Gets the value of this object in accordance with the specified settings and the specified path.
        /// </summary>
        /// <param name="path">The path used to receive the value.</param>
        /// <param name="settings">The calculation options.</param>
        /// <param name="throwOnError"><see langword="True"/> to throw an exception in case of an error; otherwise false.</param>
        /// <returns>The value of this object in accordance with the settings and the path, or <see cref="ObjectValue.Null"/>
        /// in case of an error wheres <paramref name="throwOnError"/> equals <see langword="false"/>.</returns>
        public sealed override ObjectValue GetObjectValue(ReferencePath path, PathCalculationSettings settings,
            bool throwOnError = false)
        {
            return GetObjectValue(path, settings, null, throwOnError);
        }

        /// <summary>
        /// Gets the value of this object in accordance with the specified hierarchy link and the specified path.
        /// </summary>
        /// <param name="path">The path used to receive the value.</param>
        /// <param name="hierarchyLink">The complex hierarchy link that should be used for multiple parent objects.</param>
        /// <param name="throwOnError"><see langword="True"/> to throw an exception in case of an error; otherwise false.</param>
        /// <returns>The value of this object in accordance with the hierarchy link and the path, or <see cref="ObjectValue.Null"/>
        /// in case of an error wheres <paramref name="throwOnError"/> equals <see langword="false"/>.</returns>
        public ObjectValue GetObjectValue(string path, ComplexHierarchyLink hierarchyLink, bool throwOnError = false)
        {
            return GetObjectValue(path, null, hierarchyLink, throwOnError);
        }

        /// <summary>
        /// Gets the value of this object in accordance with the specified options, hierarchy link and the specified path.
        /// </summary>
        /// <param name="path">The path used to receive the value.</param>
        /// <param name="settings">The calculation options.</param>
        /// <param name="hierarchyLink">The complex hierarchy link that should be used for multiple parent objects.</param>
        /// <param name="throwOnError"><see langword="True"/> to throw an exception in case of an error; otherwise false.</param>
        /// <returns>The value of this object in accordance with the specified options, hierarchy link and the path,
        /// or <see cref="ObjectValue.Null"/> in case of an error wheres <paramref name="throwOnError"/> equals
        /// <see langword="false"/>.</returns>
        public ObjectValue GetObjectValue(string path, PathCalculationSettings settings, ComplexHierarchyLink hierarchyLink,
            bool throwOnError = false)
        {
            var isSuccess = ReferencePath.Parse(path, Reference.Connection, Reference.ParameterGroup, out var referencePath, throwOnError);

            // A failed parse yields Null. With throwOnError set, Parse is given the flag so it can
            // report the error itself.
            if (!isSuccess)
                return ObjectValue.Null;

            return GetObjectValue(referencePath, settings, hierarchyLink, throwOnError);
        }

        /// <summary>
        /// Gets the value of this object in accordance with the specified hierarchy link and the specified path.
        /// </summary>
        /// <param name="path">The path used to receive the value.</param>
        /// <param name="hierarchyLink">The complex hierarchy link that should be used for multiple parent objects.</param>
        /// <param name="throwOnError"><see langword="True"/> to throw an exception in case of an error; otherwise false.</param>
        /// <returns>The value of this object in accordance with the hierarchy link and the path,
        /// or <see cref="ObjectValue.Null"/> in case of an error wheres <paramref name="throwOnError"/> equals
        /// <see langword="false"/>.</returns>
        public ObjectValue GetObjectValue(ReferencePath path, ComplexHierarchyLink hierarchyLink, bool throwOnError = false)
        {
            return GetObjectValue(path, null, hierarchyLink, throwOnError);
        }

        /// <summary>
        /// Gets the value of this object in accordance with the specified options, hierarchy link and the specified path.
        /// </summary>
        /// <param name="path">The path used to receive the value.</param>
        /// <param name="settings">The calculation options.</param>
        /// <param name="hierarchyLink">The complex hierarchy link that should be used for multiple parent objects.</param>
        /// <param name="throwOnError"><see langword="True"/> to throw an exception in case of an error; otherwise false.</param>
        /// <returns>The value of this object in accordance with the specified options, hierarchy link and the path,
        /// or <see cref="ObjectValue.Null"/> in case of an error wheres <paramref name="throwOnError"/> equals
        /// <see langword="false"/>.</returns>
        public ObjectValue GetObjectValue(ReferencePath path, PathCalculationSettings settings, ComplexHierarchyLink hierarchyLink, bool throwOnError = false)
        {
            return GetObjectValue(path, settings, hierarchyLink, null, throwOnError);
        }

        /// <summary>
        /// Gets the value of the instance of this object in accordance with the specified hierarchy link and the specified path.
        /// </summary>
        /// <param name="path">The path used to receive the value.</param>
        /// <param name="hierarchyLink">The complex hierarchy link that should be used for multiple parent objects.</param>
        /// <param name="objectInstance">The instance of the object on which the calculation is based.</param>
        /// <param name="throwOnError"><see langword="True"/> to throw an exception in case of an error; otherwise false.</param>
        /// <returns>The value of this object in accordance with the hierarchy link and the path,
        /// or <see cref="ObjectValue.Null"/> in case of an error wheres <paramref name="throwOnError"/> equals
        /// <see langword="false"/>.</returns>
        public ObjectValue GetObjectValue(ReferencePath path, ComplexHierarchyLink hierarchyLink, ReferenceObjectInstance objectInstance,
            bool throwOnError = false)
        {
            return GetObjectValue(path, null, hierarchyLink, objectInstance, throwOnError);
        }

        /// <summary>
        /// Gets the value of the instance of this object in accordance with the specified  options, hierarchy link and
        /// the specified path.
        /// </summary>
        /// <param name="path">The path used to receive the value.</param>
        /// <param name="settings">The calculation options.</param>
        /// <param name="hierarchyLink">The complex hierarchy link that should be used for multiple parent objects.</param>
        /// <param name="objectInstance">The instance of the object on which the calculation is based.</param>
        /// <param name="throwOnError"><see langword="True"/> to throw an exception in case of an error; otherwise false.</param>
        /// <returns>The value of this object in accordance with the specified  options, hierarchy link and the path,
        /// or <see cref="ObjectValue.Null"/> in case of an error wheres <paramref name="throwOnError"/> equals
        /// <see langword="false"/>.</returns>
        public ObjectValue GetObjectValue(ReferencePath path, PathCalculationSettings settings, ComplexHierarchyLink hierarchyLink,
            ReferenceObjectInstance objectInstance, bool throwOnError = false)
        {
            if (path == null)
            {
                if (!throwOnError)
                    return ObjectValue.Null;

                throw new ArgumentNullException(nameof(path));
            }

            // The path must start at this object's reference and contain at least one step.
            // Otherwise the result is Null, or the method throws when throwOnError is set.
            if (path.MasterGroup.Id != Reference.Id || path.Count == 0)
            {
                if (!throwOnError)
                    return ObjectValue.Null;

                throw new ArgumentException(nameof(path));
            }

            // Evaluation starts at step 0 with this object as the current object, and each step
            // handles the rest of the path.
            return path[0].GetValue(0, settings, this, hierarchyLink, objectInstance);
        }

        /// <summary>
        /// Defines whether the value of this object is loaded or not.
        /// </summary>
        /// <remarks>
        /// Gets <see langword="true"/> if value load in RAM, and
        /// Gets <see langword="false"/> if repository access is required to get this value.
        /// </remarks>
        /// <param name="path">The path used to receive the value.</param>
        /// <param name="hierarchyLink">The complex hierarchy link that should be used for multiple parent objects.</param>
        /// <returns><see langword="true"/> the value of this object has been loaded into the RAM; otherwise, <see langword="false"/>.</returns>
        public bool IsLoaded(ReferencePath path, ComplexHierarchyLink hierarchyLink = null)
        {
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            // Unlike GetObjectValue, a bad path always throws here.
            if (path.MasterGroup.Id != Reference.Id || path.Count == 0)
                throw new ArgumentException(nameof(path));

            return path[0].IsLoaded(0, this, hierarchyLink);
        }

        /// <summary>
        /// Defines whether value that related with conditions of request processing is loaded or not.
        /// </summary>
        /// <remarks>
        /// Gets <see langword="true"/> if conditions of request processing values are loaded in RAM, and
        /// Gets <see langword="false"/> if access to a repository required to get conditions of request processing values.
        /// </remarks>
        /// <param name="filter">The filter request.</param>
        /// <param name="hierarchyLink">The complex hierarchy link that should be used for multiple parent objects.</param>
        /// <returns><see langword="true"/> the conditions of request processing values are been loaded into RAM; otherwise,
        /// <see langword="false"/>.</returns>
        public bool IsLoaded(Filter filter, ComplexHierarchyLink hierarchyLink = null)
        {
            if (filter == null)
                throw new ArgumentNullException(nameof(filter));

            return IsLoaded(filter.Terms, hierarchyLink);
        }

        /// <summary>
        /// A filter counts as loaded only when every reference-object term in it, including those
        /// in nested groups, has a loaded path. The first unloaded term ends the check with false,
        /// and an empty group gives true.
        /// </summary>
        private bool IsLoaded(TermGroup termGroup, ComplexHierarchyLink hierarchyLink)
        {
            // Добавление условий из групп.
            foreach (var termGroupItem in termGroup)
            {
                if (termGroupItem.IsGroup)
                {
                    if (IsLoaded(termGroupItem.AsGroup, hierarchyLink))
                        continue;
                    return false;
                }

                if (termGroupItem.IsReferenceObjectTerm && !IsLoaded(termGroupItem.AsReferenceObjectTerm.Path, hierarchyLink))
                    return false;
            }

            return true;
        }
    }
}
