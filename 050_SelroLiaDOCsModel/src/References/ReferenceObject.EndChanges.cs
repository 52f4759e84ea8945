/*
 * Finishes, cancels and deletes a reference object's edit, and handles unlocking plus the undo and
 * save-set plumbing that these steps use. Edit state lives in _editData: a list of copies whose
 * count is ChangesCounter, an optional save set, the changed complex-hierarchy links and, for
 * stand-alone edits, the ChangingObject. EndChanges and CancelChanges do their full work only when
 * one copy is left; with more copies they just drop the newest copy, and cancelling also restores
 * the object from it. Deleting runs ProcessDeleting, then an optional server call, then
 * BeginPostDeleting and EndPostDeleting, which clean the cache, the parent's children and the
 * links. Most public operations come as a synchronous method and a ValueTask method that follow
 * the same steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Characteristics;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Links;

using SelroLia.DOCs.Model.Undo;

using SelroLia.DOCs.Resources;

using SelroLia.DOCs.Model.References.Nomenclature.DesignContexts.Events;
using Strings = SelroLia.DOCs.Resources.Strings;
using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;
using ParameterGroupEvent = SelroLia.DOCs.Model.References.Events.ParameterGroupEvent;

namespace SelroLia.DOCs.Model.References
{
    /// <summary>
    /// Сслыка на объект справочника
    /// </summary>
    public partial class ReferenceObject : DesktopObject
    {
        #region Published Code

        /// <summary>
        /// Завершает процесс редактирования объекта. После завершения вызывается социализация
        /// изменений на сервере. При вызове данного метода следует обработать возвращаемое значение.
        /// Объект находится в состоянии редактирования, если «IsChanged» возвращает «true».
        /// </summary>
        /// <returns>
        /// <p>Если объект находится в состояниии редактирования — будет возвращено значение типа bool, равное</p>
        /// <p>— значению «true», если изменения объекта были завершены и сохранены на сервере;</p>
        /// <p>— значению «false», если возник ошибка социализации или отмена сохранения.</p>
        /// <p>Если объект не находится в состоянии редактирования — будет возвращено значение «true».</p>
        /// </returns>
        public override bool EndChanges()
        {
            // Both checks run before the change state is read, so a class that cannot sit at the
            // root throws even when nothing was changed.
            ValidateChanging();
            ValidateParent();

            // A false result from the overridable hook returns before any edit state is touched,
            // so the object stays open for editing.
            if (!RaiseOnApplyingChanges(true))
                return false;

            // Read before saving. At a nested level this value is returned even though nothing is
            // saved there.
            bool result = IsChanged;
            // Only the outermost level, with one copy left, saves or cancels; at deeper levels the
            // else branch just drops the newest copy.
            if (ChangesCounter == 1)
            {
                // An object that belongs to a save set owned by another object cannot finish
                // alone; the set's owner has to end it.
                if (_editData.SaveSet != null && _editData.SaveSet.Owner != this)
                    throw new InvalidOperationException(Strings.Messages.ReferenceObjectIsInSaveSetError);

                // When this object owns the save set, the set ends every member together and its
                // result is returned, and the single-object save below is skipped.
                if (SaveSet != null && SaveSet.Owner == this)
                    return SaveSet.EndChanges(this);

                // With no changes, the outermost EndChanges cancels instead, which releases the
                // edit data, and the false read from IsChanged is returned.
                if (result)
                {
                    // Computed before Save, so it uses the new-object state and design context
                    // that the object had when editing ended.
                    bool isOriginalSubstituted = IsNew && SystemFields.DesignContextId != 0;

                    // The EndChanges lock covers both the save and the cleanup in OnEndChanges. If
                    // the save fails, the method returns false from inside it and OnEndChanges is
                    // not reached, so _editData stays and the object remains open.
                    using (_editData.Lock(EditData.LockType.EndChanges))
                    {
                        if (!Save(false, true))
                            return false;

                        OnEndChanges(false);
                    }

                    // Applicability is recorded only after a successful save, keyed by the
                    // object's Guid paired with its Id.
                    if (Reference.ParameterGroup.SupportsApplicability)
                        Reference.Connection.References.ProductsApplicability.SaveAddedApplicability(new[] { new KeyValuePair<Guid, int>(Guid, Id) });

                    // For a new object in a design context, a reference that can dispatch
                    // design-context events gets an event carrying Id, the context id and the
                    // original id. The null-conditional call skips references that cannot
                    // dispatch.
                    if (isOriginalSubstituted)
                        (Reference as IDesignContextEventDispatcher)?.Dispatch(
                            new OriginalSubstitutedDesignContextEvent(Id, SystemFields.DesignContextId, SystemFields.OriginalId));
                }
                else
                {
                    CancelChanges(null);
                }
            }
            else
            {
                // Nested level: only the newest copy is removed, and the edits made at this level
                // stay in the object.
                _editData.Copies.RemoveAt(_editData.Copies.Count - 1);
            }

            return result;
        }

        /// <inheritdoc cref="EndChanges"/>
        public override async ValueTask<bool> EndChangesAsync(CancellationToken token = default)
        {
            // Same sequence as EndChanges. Each server step is awaited with the token, and
            // ConfigureAwait(false) keeps the continuations off the caller's context.
            ValidateChanging();
            ValidateParent();

            if (!RaiseOnApplyingChanges(true))
                return false;

            bool result = IsChanged;
            if (ChangesCounter == 1)
            {
                if (_editData.SaveSet != null && _editData.SaveSet.Owner != this)
                    throw new InvalidOperationException(Strings.Messages.ReferenceObjectIsInSaveSetError);

                if (SaveSet != null && SaveSet.Owner == this)
                    return await SaveSet.EndChangesAsync(this, token).ConfigureAwait(false);

                if (result)
                {
                    // Taken before SaveAsync for the same reason as in the synchronous version.
                    bool isOriginalSubstituted = IsNew && SystemFields.DesignContextId != 0;

                    using (_editData.Lock(EditData.LockType.EndChanges))
                    {
                        // A failed asynchronous save also returns inside the lock and leaves the
                        // edit data in place.
                        if (!await SaveAsync(false, true, token).ConfigureAwait(false))
                            return false;

                        OnEndChanges(false);
                    }

                    if (Reference.ParameterGroup.SupportsApplicability)
                        await Reference.Connection.References.ProductsApplicability.SaveAddedApplicabilityAsync(
                            new[] { new KeyValuePair<Guid, int>(Guid, Id) }, token).ConfigureAwait(false);

                    if (isOriginalSubstituted)
                    {
                        // A type pattern replaces the null-conditional call so that the dispatch
                        // can be awaited.
                        if (Reference is IDesignContextEventDispatcher dispatcher)
                            await dispatcher.DispatchAsync(
                               new OriginalSubstitutedDesignContextEvent(Id, SystemFields.DesignContextId, SystemFields.OriginalId), token).ConfigureAwait(false);
                    }
                }
                else
                {
                    // With no changes, the edit is cancelled through the internal overload and no
                    // save set is passed.
                    await CancelChangesAsync(null, token: token).ConfigureAwait(false);
                }
            }
            else
            {
                // Nested level: drop only the newest copy.
                _editData.Copies.RemoveAt(_editData.Copies.Count - 1);
            }

            return result;
        }

        /// <summary>
        /// Applies only to references with a hierarchy and classes, and only when the class forbids
        /// root objects. Because &amp;&amp; binds tighter than ||, it throws in a simple hierarchy
        /// when neither NewParent nor Parent is set. In a complex hierarchy it throws when
        /// ChangedHierarchyLinks is null or empty, and that property creates an empty list while
        /// the object is changing.
        /// </summary>
        private void ValidateParent()
        {
            if (Reference.ParameterGroup.HasHierarchy && Reference.ParameterGroup.SupportsClasses && !Class.CanCreateInRoot)
                if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple && NewParent == null &&
                    Parent == null || Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex &&
                    ChangedHierarchyLinks.IsNullOrEmpty())
                {
                    throw new InvalidOperationException(string.Format(Strings.Messages.ObjectsOfCurrentClassCantBeRootError, Class, Reference.ParameterGroup));
                }
        }

        /// <summary>
        /// Вызывается перед закрытием объекта
        /// </summary>
        /// <param name="endChanges">На <c>true</c>, если данный метод вызывается для закрытия изменений</param>
        /// <returns><c>true</c>, если закрытие объекта разрешено</returns>
        protected virtual bool OnApplyingChanges(bool endChanges) => true;

        /// <summary>
        /// Internal entry point that lets save sets and other callers in the assembly run the
        /// protected hook.
        /// </summary>
        internal bool RaiseOnApplyingChanges(bool endChanges) => OnApplyingChanges(endChanges);

        #endregion

        #region Undo

        /// <summary>
        /// Looks for the manager starting at this object's reference. While a reference has no
        /// manager and is a one-to-many table, the search moves to the reference of that table's
        /// master object. For example, a table row with no manager of its own gets its master's
        /// manager, and a reference outside such a chain with no manager gives null.
        /// </summary>
        internal UndoManager UndoManager
        {
            get
            {
                Reference reference = Reference;
                while (reference != null)
                {
                    if (reference.UndoManager != null)
                        return reference.UndoManager;
                    reference = reference.LinkInfo is { IsTableOneToMany: true } ? reference.LinkInfo.MasterObject.Reference : null;
                }
                return null;
            }
        }

        /// <summary>
        /// The reference chain is walked again on every read, so code that checks HasUndoManager
        /// and then uses UndoManager walks it twice.
        /// </summary>
        internal bool HasUndoManager => UndoManager != null;

        /// <summary>
        /// Actions are attached to the newest copy, so they are grouped by edit level. This
        /// requires _editData; when there are no copies, the action is dropped.
        /// </summary>
        internal void AddUndoAction(UndoAction action)
        {
            EditingObjectCopy editingObjectCopy = _editData.Copies.Count == 0 ? null : _editData.Copies.Last();

            editingObjectCopy?.UndoActions.Add(action);
        }

        #endregion

        #region Packet

        /// <summary>
        /// Набор упаковок объекта
        /// </summary>
        public DesktopObjectPacketSet<ReferenceObject> PacketSet { get => _packetSet ?? _editData?.SaveSet; internal set => _packetSet = value; }

        #endregion

        #region Save Set

        /// <summary>
        /// Сохранение объекта в сет сохранения
        /// </summary>
        public ReferenceObjectSaveSet SaveSet
        {
            // Null when the object is not being edited.
            get => _editData?.SaveSet;
            // The setter dereferences _editData, so it can only be used while the object is being
            // edited.
            internal set => _editData.SaveSet = value;
        }

        /// <summary>
        /// Создание сета сохранения
        /// </summary>
        public void CreateSaveSet()
        {
            // Calling this again on the set's owner does nothing; if the object already belongs to
            // another object's set, it throws.
            ValidateChanging();

            if (SaveSet != null)
            {
                if (this == SaveSet.Owner)
                    return;
                else
                    throw new InvalidOperationException();
            }

            // The object is added to the new set first and then made its owner, so the set both
            // contains it and is owned by it.
            ReferenceObjectSaveSet set = new ReferenceObjectSaveSet();
            set.Add(this);
            set.Owner = this;
        }

        #endregion
        #region Private Code

        /// <summary>
        /// Runs after a successful save and ends the editing state. The flag name is used as it
        /// stands: when true, partial links are cleared at the end, and EndChanges passes false.
        /// </summary>
        internal void OnEndChanges(bool createPatialLinks)
        {
            // Undo actions are handed over only while an undo block is open and the manager is not
            // saving.
            if (HasUndoManager && UndoManager.BlockOpened && !UndoManager.Saving)
            {
                // Actions with equal keys are merged into the first one. For example, three
                // actions where two share a key produce two entries, and SortedDictionary passes
                // them on in key order.
                var dictionary = new SortedDictionary<IActionKey, UndoAction>();
                foreach (UndoAction undoAction in _editData.Copies.Last().UndoActions)
                {
                    if (dictionary.TryGetValue(undoAction.GetKey(), out var mergeAction))
                        mergeAction.Merge(undoAction);
                    else
                        dictionary.Add(undoAction.GetKey(), undoAction);
                }
                UndoManager.AddUndoActions(dictionary.Values);
            }

            // If the changing object is of another type, it is marked not actual for this object.
            // Otherwise, this object becomes not actual exactly when it is a different instance
            // from the changing object.
            if (ChangingObject.GetType() != GetType())
                ChangingObject.SetNotActual(this, true);
            else
                IsNotActual = ChangingObject != this;

            // For stand-alone edits, a hierarchy link that points at this copy is switched to the
            // changing object. The changing object then either loses the copies that refer to this
            // object or, if only one copy is left, loses its edit data entirely.
            if (ChangingObject.StandAloneChanging)
            {
                if (_editData.HierarchyLink?.ChildObject == this)
                    _editData.HierarchyLink.ChangeChildObject(ChangingObject);
                // для обхода случая, когда сохраняется оригинал, отменяются изменения объектов из сохранения, а потом второй объект копии
                if (ChangingObject._editData.Copies.Count > 1)
                    ChangingObject._editData.Copies.RemoveAll(editingCopy => editingCopy.ReferenceObject == this);
                else
                    ChangingObject._editData = null;
            }
            // From here on ChangesCounter is 0, and SaveSet, ChangingObject and Prototype read
            // null.
            _editData = null; //завершились изменения

            // In a simple hierarchy with design contexts, once a substitute is saved, the loaded
            // sibling whose Id equals OriginalId is removed from the parent's loaded children.
            if (Reference.ParameterGroup.SupportsDesignContexts && Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple &&
                SystemFields.OriginalId > 0 && _baseObject.Parent?.Children?.Any() == true)
            {
                var original = _baseObject.Parent.Children.Where(o => o.Id == SystemFields.OriginalId).FirstOrDefault();
                if (original != null)
                    _baseObject.Parent?.Children._loader.RemoveObject(original);
            }

            if (createPatialLinks)
                Links.ClearPartial();
        }

        #endregion
        #region Cancel Changes

        /// <summary>
        /// Отменить изменения
        /// </summary>
        public override void CancelChanges()
        {
            // The owner of a save set, at the outermost level, cancels the whole set; every other
            // case goes to the internal overload with no set.
            if (SaveSet != null && SaveSet.Owner == this && ChangesCounter == 1)
            {
                SaveSet.CancelChanges();
                return;
            }
            CancelChanges(null);
        }

        /// <inheritdoc cref="CancelChanges"/>
        public override async ValueTask CancelChangesAsync(CancellationToken token = default)
        {
            // Same choice as CancelChanges, awaited.
            if (SaveSet != null && SaveSet.Owner == this && ChangesCounter == 1)
            {
                await SaveSet.CancelChangesAsync(token).ConfigureAwait(false);
                return;
            }
            await CancelChangesAsync(null, token: token).ConfigureAwait(false);
        }

        /// <summary>
        /// saveSet is the set performing the cancel. revisionObjects and guidsToDeleteApplicability
        /// let a caller collect revision-name updates and applicability deletions for a batch; when
        /// they are null, these run right away for this object.
        /// </summary>
        internal void CancelChanges(ReferenceObjectSaveSet saveSet, List<ReferenceObject> revisionObjects = null,
            List<Guid> guidsToDeleteApplicability = null)
        {
            ValidateChanging(true);

            // Captured before the lock because deleting calls ResetState on the base object, which
            // can change what IsAdded reports later.
            bool isAdded = IsAdded;
            ReferenceObject oldPrototype = null;

            using (_editData.Lock(EditData.LockType.CancelChanges))
            {
                bool delete = false;
                ReferenceObject oldState = null;
                // Outermost level: the whole edit is undone and the edit data released.
                if (_editData.Copies.Count == 1)
                {
                    // An object in a save set can be cancelled only by that set. A null saveSet
                    // while the object is in a set also throws.
                    if (_editData.SaveSet != null && _editData.SaveSet != saveSet)
                        throw new InvalidOperationException(Strings.Messages.ReferenceObjectIsInSaveSetError);

                    if (_editData.Links != null)
                    {
                        // Each changed complex link is detached from saving. Newly added links
                        // leave the cache, but only when both ids are positive, and leave the
                        // object collections; existing links are reset.
                        foreach (ComplexHierarchyLink link in _editData.Links)
                        {
                            link.SaveWith = null;
                            if (link.IsAdded)
                            {
                                if (link.ParentObjectId > 0 && link.ChildObjectId > 0)
                                    Reference.Cache.Remove(link);

                                link.RemoveFromObjectCollections();
                            }
                            else
                            {
                                link.Reset(true);
                            }
                        }
                    }

                    // A new object is deleted instead of restored, and so is a partial object
                    // inside a save set.
                    delete = _baseObject.IsAdded ||
                        _editData.SaveSet != null && _baseObject.ObjectInfo.Partial;

                    try
                    {
                        if (delete)
                        {
                            // Removal is requested from the server only outside a save set.
                            DeleteObject(_editData.SaveSet == null);

                            // For non-partial objects in references with revisions, revision names
                            // are updated now, or the object is queued when the caller passed a
                            // list.
                            if (!_baseObject.ObjectInfo.Partial && Reference.ParameterGroup.SupportsRevisions)
                                if (revisionObjects != null)
                                    revisionObjects.Add(this);
                                else
                                    Reference.UpdateLastRevisionNames(this);

                            if (CharacteristicReference.ContainsLinkedCharacteristicsGroups(Class))
                                CharacteristicReference.ClearLinkedCharacteristics(this, saveSet);
                        }
                        else
                        {
                            // When nothing is deleted, the server lock is released. With
                            // stand-alone editing it is released only when the changing object has
                            // one copy left, so the record stays locked while other copies are
                            // open.
                            if (ChangingObject.StandAloneChanging)
                            {
                                //если открыто несколько копий, то запись объекта блокируется
                                if (ChangingObject._editData.Copies.Count == 1)
                                    ChangingObject.Unlock();
                            }
                            else
                            {
                                Unlock();
                            }
                        }
                    }
                    finally
                    {
                        // The finally block runs even when the delete or the unlock throws, so
                        // _editData is always cleared at the outermost level.
                        if (!delete && ChangingObject.StandAloneChanging)
                        {
                            if (ChangingObject._editData.Copies.Count > 1)
                                //здесь удаляем все копии из объекта-основы, что сами убрались из сохранения
                                ChangingObject._editData.Copies.RemoveAll(editingCopy => editingCopy.ReferenceObject == this);
                            else
                                ChangingObject._editData = null;

                            if (_editData.HierarchyLink?.ChildObject == this)
                                _editData.HierarchyLink.ChangeChildObject(ChangingObject);
                            // для обхода случая, когда сохраняется оригинал, отменяются изменения объектов из сохранения, а потом второй объект копии
                            IsNotActual = true;
                        }
                        // Prototype and the first copy are read from _editData, so they must be
                        // taken before it is cleared on the next lines.
                        oldPrototype = Prototype;
                        oldState = _editData.Copies[0].ReferenceObject;
                        _editData = null;
                    }
                }
                else
                {
                    // Nested level: the newest copy becomes the state to restore and is removed
                    // from the list.
                    oldState = _editData.Copies[_editData.Copies.Count - 1].ReferenceObject;
                    _editData.Copies.RemoveAt(_editData.Copies.Count - 1);
                }

                // State is copied back only when the object was modified and not deleted.
                if (IsModified && !delete && oldState != null)
                    oldState.CopyTo(this);
            }

            // _editData is null only after an outermost cancel, so nested cancels skip the
            // OnCancelChanges notification and the applicability cleanup.
            if (_editData == null)
            {
                OnCancelChanges(isAdded, oldPrototype);

                // Applicability is removed only for newly added objects, either queued by Guid for
                // the caller or deleted at once.
                if (isAdded && Reference.ParameterGroup.SupportsApplicability)
                    if (guidsToDeleteApplicability != null)
                        guidsToDeleteApplicability.Add(Guid);
                    else
                        Reference.Connection.References.ProductsApplicability.DeleteApplicability(new[] { Guid });
            }
        }

        /// <summary>
        /// Same sequence as the synchronous CancelChanges, with each server step awaited;
        /// applicabilityGuids plays the part of guidsToDeleteApplicability.
        /// </summary>
        internal async ValueTask CancelChangesAsync(
            ReferenceObjectSaveSet saveSet, List<ReferenceObject> revisionObjects = null,
            List<Guid> applicabilityGuids = null, CancellationToken token = default)
        {
            ValidateChanging(true);

            bool isAdded = IsAdded;
            ReferenceObject oldPrototype = null;

            using (_editData.Lock(EditData.LockType.CancelChanges))
            {
                bool delete = false;
                ReferenceObject oldState = null;
                if (_editData.Copies.Count == 1)
                {
                    // The same save-set ownership rule as in the synchronous version.
                    if (_editData.SaveSet != null && _editData.SaveSet != saveSet)
                        throw new InvalidOperationException(Strings.Messages.ReferenceObjectIsInSaveSetError);

                    if (_editData.Links != null)
                    {
                        foreach (ComplexHierarchyLink link in _editData.Links)
                        {
                            link.SaveWith = null;
                            if (link.IsAdded)
                            {
                                if (link.ParentObjectId > 0 && link.ChildObjectId > 0)
                                    Reference.Cache.Remove(link);

                                link.RemoveFromObjectCollections();
                            }
                            else
                            {
                                link.Reset(true);
                            }
                        }
                    }

                    // The same deletion rule: new objects, or partial objects inside a save set.
                    delete = _baseObject.IsAdded ||
                        _editData.SaveSet != null && _baseObject.ObjectInfo.Partial;

                    try
                    {
                        if (delete)
                        {
                            await DeleteObjectAsync(_editData.SaveSet == null, token).ConfigureAwait(false);

                            if (!_baseObject.ObjectInfo.Partial && Reference.ParameterGroup.SupportsRevisions)
                                if (revisionObjects != null)
                                    revisionObjects.Add(this);
                                else
                                    await Reference.UpdateLastRevisionNamesAsync(this, token).ConfigureAwait(false);

                            if (await CharacteristicReference.ContainsLinkedCharacteristicsGroupsAsync(Class, token).ConfigureAwait(false))
                                await CharacteristicReference.ClearLinkedCharacteristicsAsync(this, saveSet, token).ConfigureAwait(false);
                        }
                        else
                        {
                            if (ChangingObject.StandAloneChanging)
                            {
                                //если открыто несколько копий, то запись объекта блокируется
                                if (ChangingObject._editData.Copies.Count == 1)
                                    await ChangingObject.UnlockAsync(token).ConfigureAwait(false);
                            }
                            else
                            {
                                await UnlockAsync(token).ConfigureAwait(false);
                            }
                        }
                    }
                    finally
                    {
                        // As in the synchronous version, stand-alone copies are detached even when
                        // an awaited step throws.
                        if (!delete && ChangingObject.StandAloneChanging)
                        {
                            if (ChangingObject._editData.Copies.Count > 1)
                                //здесь удаляем все копии из объекта-основы, что сами убрались из сохранения
                                ChangingObject._editData.Copies.RemoveAll(editingCopy => editingCopy.ReferenceObject == this);
                            else
                                ChangingObject._editData = null;

                            if (_editData.HierarchyLink?.ChildObject == this)
                                _editData.HierarchyLink.ChangeChildObject(ChangingObject);
                            // для обхода случая, когда сохраняется оригинал, отменяются изменения объектов из сохранения, а потом второй объект копии 
                            IsNotActual = true;
                        }
                        oldPrototype = Prototype;
                        oldState = _editData.Copies[0].ReferenceObject;
                        _editData = null;
                    }
                }
                else
                {
                    oldState = _editData.Copies[_editData.Copies.Count - 1].ReferenceObject;
                    _editData.Copies.RemoveAt(_editData.Copies.Count - 1);
                }

                if (IsModified && !delete && oldState != null)
                    oldState.CopyTo(this);
            }

            // Only an outermost cancel gets here with _editData null.
            if (_editData == null)
            {
                OnCancelChanges(isAdded, oldPrototype);

                if (isAdded && Reference.ParameterGroup.SupportsApplicability)
                    if (applicabilityGuids != null)
                        applicabilityGuids.Add(Guid);
                    else
                        await Reference.Connection.References.ProductsApplicability.DeleteApplicabilityAsync(new[] { Guid }, token).ConfigureAwait(false);
            }
        }

        #endregion

        #region Unlock

        /// <summary>
        /// Возвращает признак, может ли текущий пользователь снять захват объекта
        /// </summary>
        public bool CanUnlock
        {
            get
            {
                // Unlocking is never allowed for desktop-supporting groups, for groups that are
                // not in normal activity status, or for objects that are not checked out, not
                // master or newly added. A partial object can be unlocked only by an
                // administrator.
                if (Reference.ParameterGroup.SupportsDesktop ||
                    Reference.ParameterGroup.ActivityStatus != GroupActivityStatus.Normal ||
                    !IsCheckedOut || !IsMaster || IsAdded ||
                    IsPartial && !Reference.Connection.IsAdministrator)
                {
                    return false;
                }

                // The user who holds the checkout may always release it.
                if (IsCheckedOutByCurrentUser)
                {
                    return true;
                }

                // Any other user needs the unlock command right on this reference.
                return AccessRights.IsCommandAllowed(AccessType.Object.UnlockReferenceObject, Reference.ParameterGroup.ReferenceInfo);
            }
        }

        /// <summary>
        /// Снять захват с текущего объекта
        /// </summary>
        public void Unlock()
        {
            // Returns without any message when unlocking is not allowed.
            if (!CanUnlock)
                return;

            // The server call takes the parameter group id and a one-element id array, and the
            // client view is reset afterwards.
            Reference.Connection.Server.UnlockReferenceData(Reference.ParameterGroup.Id, new int[] { Id });
            ResetClientView();
        }

        /// <inheritdoc cref="Unlock"/>
        public async ValueTask UnlockAsync(CancellationToken token = default)
        {
            if (!CanUnlock)
                return;

            // Same steps as Unlock, awaited.
            await Reference.Connection.Server.UnlockReferenceDataAsync(Reference.ParameterGroup.Id, new int[] { Id }, token).ConfigureAwait(false);
            ResetClientView();
        }

        #endregion

        #region Delete

        /// <summary>
        /// Удалить объект
        /// </summary>
        public void Delete()
        {
            // Deletion always asks the server here (fromServer true).
            ValidateDelete(true);
            DeleteObject(true);

            // Unlike the cancel path, revision names are updated here without checking
            // SupportsRevisions or partial state.
            Reference.UpdateLastRevisionNames(this);

            if (CharacteristicReference.ContainsLinkedCharacteristicsGroups(Class))
                CharacteristicReference.ClearLinkedCharacteristics(this, SaveSet);
        }

        /// <inheritdoc cref="Delete"/>
        public async ValueTask DeleteAsync(CancellationToken token = default)
        {
            ValidateDelete(true);
            // Same steps as Delete, awaited.
            await DeleteObjectAsync(true, token).ConfigureAwait(false);

            await Reference.UpdateLastRevisionNamesAsync(this, token).ConfigureAwait(false);

            if (await CharacteristicReference.ContainsLinkedCharacteristicsGroupsAsync(Class, token).ConfigureAwait(false))
                await CharacteristicReference.ClearLinkedCharacteristicsAsync(this, SaveSet, token).ConfigureAwait(false);
        }

        /// <summary>
        /// ProcessDeleting returns three values. False stops the delete. True means the server must
        /// remove the object. Null means the object was already marked deleted locally and only the
        /// post-processing remains.
        /// </summary>
        internal void DeleteObject(bool fromServer)
        {
            DeleteOperationResult result = null;

            bool? doDelete = ProcessDeleting(fromServer, out var isAdded);
            if (doDelete is false)
            {
                return;
            }

            if (doDelete == true)
            {
                // Event handlers can veto the delete before the server is called.
                if (!RaiseDeleting())
                {
                    return;
                }

                result = Reference.Connection.Server.RemoveReferenceData(Reference.Id, Id);
                // Marked deleted only when the server's result reports the deletion.
                _baseObject.IsDeleted = result is { IsDeleted: true };
            }

            // Captured before BeginPostDeleting, which may clear IsDeleted for recycle-bin
            // references, so EndPostDeleting still sees the original outcome.
            bool isDeleted = _baseObject.IsDeleted;
            BeginPostDeleting(fromServer, isAdded);

            // Also called with a null result when the deletion happened only locally.
            Reference.UpdateOrders(result);

            EndPostDeleting(isAdded, isDeleted);
        }

        internal async ValueTask DeleteObjectAsync(bool fromServer, CancellationToken token)
        {
            DeleteOperationResult result = null;

            // Same three-way decision as DeleteObject.
            bool? doDelete = ProcessDeleting(fromServer, out var isAdded);
            if (doDelete is false)
            {
                return;
            }

            if (doDelete == true)
            {
                if (!RaiseDeleting())
                {
                    return;
                }

                result = await Reference.Connection.Server.RemoveReferenceDataAsync(Reference.Id, Id,
                    token).ConfigureAwait(false);
                // As in the synchronous version, only a server-confirmed deletion sets the flag.
                _baseObject.IsDeleted = result is { IsDeleted: true };
            }

            bool isDeleted = _baseObject.IsDeleted;
            BeginPostDeleting(fromServer, isAdded);

            Reference.UpdateOrders(result);

            EndPostDeleting(isAdded, isDeleted);
        }

        /// <summary>
        /// Returns false for an object that is already deleted. When there is no edit data or no
        /// save set, OnDeleting can veto an existing object. On success, an undo action is recorded
        /// and the base object's state is reset.
        /// </summary>
        private bool TryBeginDeleting(out bool isAdded)
        {
            isAdded = _baseObject.IsAdded;
            if (_baseObject.IsDeleted)
                return false;

            // True when _editData is null or has no save set.
            if (_editData is not { SaveSet: not null })
            {
                if (!isAdded && !OnDeleting())
                {
                    return false;
                }
            }

            UndoManager undoManager = UndoManager;
            if (undoManager != null && undoManager.BlockOpened && !undoManager.Saving)
            {
                undoManager.AddUndoAction(new DeleteObjectUndoAction(this));
            }

            _baseObject.ResetState();
            return true;
        }

        /// <summary>
        /// Worked cases: an existing object in an ordinary reference with fromServer true returns
        /// true. A new object, or any object with fromServer false, is flagged deleted and returns
        /// null. An existing row of a one-to-many table raises the deleting event, is removed from
        /// the table, is flagged and returns null.
        /// </summary>
        internal bool? ProcessDeleting(bool fromServer, out bool isAdded)
        {
            if (!TryBeginDeleting(out isAdded))
            {
                return false;
            }

            if (Reference.ParameterGroup.IsTableOneToMany)
            {
                if (!isAdded)
                {
                    if (!RaiseDeleting())
                    {
                        return false;
                    }

                    ((OneToManyTable)Reference.LinkInfo).DeleteObject(this);
                }
                _baseObject.IsDeleted = true;
            }
            else if (isAdded || !fromServer)
            {
                _baseObject.IsDeleted = true;
            }
            else
            {
                return true;
            }

            return null;
        }

        /// <summary>
        /// Does nothing unless the object is flagged deleted, so a vetoed or failed server removal
        /// skips all cleanup.
        /// </summary>
        internal void BeginPostDeleting(bool fromServer, bool isAdded)
        {
            if (!_baseObject.IsDeleted)
                return;

            // In a recycle-bin reference, a non-partial object with a nonzero id is not removed
            // locally: it is marked Deleted in its info only when the deletion came from the
            // server, and its IsDeleted flag is cleared.
            if (Reference.ParameterGroup.ReferenceGroup.SupportsRecycleBin && !_baseObject.ObjectInfo.Partial && _baseObject.Id != 0)
            {
                if (fromServer)
                {
                    _baseObject.ObjectInfo.Deleted = true;
                }
                _baseObject.IsDeleted = false;
            }

            // When the reference loads deleted objects, such an object stays in its collections
            // and the cache.
            if (!_baseObject.IsDeleted && Reference.LoadSettings.LoadDeleted && _baseObject.ObjectInfo.Deleted)
            {
                return;
            }

            // In a complex hierarchy, every loaded link where the object is parent or child is
            // detached and removed from the cache.
            if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
            {
                int id = _baseObject.Id;
                var connections = Reference.Cache.GetLoadedHierarchyLinks().Where(
                    hl => hl.ParentObjectId == id || hl.ChildObjectId == id).ToArray();
                foreach (var link in connections)
                {
                    link.RemoveFromObjectCollections();
                }
                Reference.Cache.Remove(connections);
            }

            // A partial object can be from a complex hierarchy
            if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex ||
                IsPartial && Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
            {
                // Objects outside a complex hierarchy, and partial objects of one, are removed
                // from the parent's loaded children unless they are new.
                if (!isAdded && _baseObject.Parent.Children != null)
                {
                    _baseObject.Parent.Children._loader.RemoveObject(this);
                }
            }

            // A slave reference reports the deletion to its link.
            if (Reference.IsSlave)
            {
                Reference.LinkInfo.OnObjectDeleted(this);
            }

            // Every path that reaches this point removes the object from the cache.
            Reference.Cache.Remove(this);
        }

        internal void EndPostDeleting(bool isAdded, bool isDeleted)
        {
            // The non-short-circuit | evaluates both sides. OnDelete runs only for existing
            // objects whose deletion flag was set before post-processing, so a recycle-bin
            // deletion still runs it.
            if (!isDeleted | isAdded)
                return;

            OnDelete();
            // After a row is deleted, the remaining rows of a one-to-many table are reordered.
            if (Reference.ParameterGroup.IsTableOneToMany)
            {
                ((OneToManyTable)Reference.LinkInfo).OrderObjects();
            }
        }

        internal bool RaiseDeleting()
        {
            // With no handlers, or for a partial object, deletion is allowed without raising the
            // event.
            if (Reference.ParameterGroup.EventHandlers == null || _baseObject.ObjectInfo.Partial)
                return true;

            // The deleting handlers get a macro context for this object and the reference, and
            // their outcome decides whether deletion goes ahead.
            return RaiseEvent(() => Reference.ParameterGroup.EventHandlers.RaiseEvent(ParameterGroupEvent.ReferenceObjectDeleting,
                new MacroContext(this), Reference));
        }

        #endregion

        #region StandAloneChanging

        /// <summary>
        /// Открыт на изменение
        /// </summary>
        public override bool Changing => EditableObject == this;

        /// <summary>
        /// Отдельное открытие
        /// </summary>
        public bool StandAloneChanging => _editData is { StandAloneChanging: true };

        /// <summary>
        /// Объект, открытый на редактирование. Значение может совпадать с текущим объектом
        /// </summary>
        public ReferenceObject ChangingObject => _editData?.ChangingObject;

        /// <summary>
        /// Openned copies associated with the current object. Exists for objects with 'StandAloneChanging'.
        /// </summary>
        public ReadOnlyCollection<ReferenceObject> StandAloneCopies => StandAloneChanging
            ? _editData.Copies.Select(copy => copy.ReferenceObject).ToList().AsReadOnly()
            : null;

        /// <summary>
        /// Является не первоначальным, а полученным в результате открытия на редактирование
        /// </summary>
        public bool IsCopy => _editData is { IsCopy: true };

        /// <summary>
        /// Необходимо использовать при редактировании вместо текущего объекта
        /// </summary>
        public ReferenceObject EditableObject
        {
            get
            {
                // Without stand-alone editing, the object edits itself; with stand-alone editing,
                // the first copy is the one to edit. Null when the object is not being edited.
                if (_editData != null)
                {
                    if (!_editData.StandAloneChanging)
                    {
                        return this;
                    }

                    return _editData.Copies[0].ReferenceObject;
                }

                return null;
            }
        }

        internal ReferenceObject OriginalObject
        {
            get
            {
                // A stand-alone changing object is the original; otherwise the newest copy's
                // object is.
                if (_editData == null)
                    return null;
                return ChangingObject is { StandAloneChanging: true } ? ChangingObject : _editData.Copies.Last().ReferenceObject;
            }
        }

        /// <summary>
        /// Когда объект отркывается на редактирование (<c>IsCopy == <see langword="true"/></c>), автоматически создается
        /// копия данного объекта. Данное св-во возвращает эту копию.
        /// </summary>
        public ReferenceObject Prototype => _editData?.Prototype;

        #endregion

        #region Parent

        /// <summary>
        /// Родительские объекты
        /// </summary>
        internal List<ComplexHierarchyLink> ChangedHierarchyLinks
        {
            get
            {
                // Null unless the object is changing in a complex hierarchy; otherwise the list is
                // created on first access and kept in the edit data.
                if (!Changing || Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
                    return null;

                EditData editData = _editData;
                editData.Links ??= new List<ComplexHierarchyLink>();
                return editData.Links;
            }
        }

        /// <summary>
        /// Unlike ChangedHierarchyLinks, this never creates the list and does not check the
        /// changing state or hierarchy type.
        /// </summary>
        internal List<ComplexHierarchyLink> GetChangedHierarchyLinks()
        {
            return _editData?.Links;
        }

        #endregion
        #region ChangesCounter

        /// <summary>
        /// Количество копий объекта
        /// </summary>
        public int ChangesCounter => _editData?.Copies.Count ?? 0;

        #endregion

        /// <summary>
        /// Редактирование объекта было отменено, и текущий объект является неактуальной версией 
        /// </summary>
        public bool IsNotActual { get; internal set; }

        internal EditSession EditSession
        {
            // Reads null when the object is not changing; setting it then throws.
            get => Changing ? _editData.EditSession : null;
            set
            {
                if (!Changing)
                    throw new InvalidOperationException("Changing");
                _editData.EditSession = value;
            }
        }
    }
}
