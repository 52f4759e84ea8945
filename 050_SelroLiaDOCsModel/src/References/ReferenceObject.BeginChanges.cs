/*
 * Puts reference objects into edit mode and takes them out again: it raises creation events for
 * newly initialized objects, reloads an object from the server before editing, hands out
 * stand-alone editable copies or copies of a new class, and commits edits. All edit state lives in
 * _editData: a copy's EditData names its source as ChangingObject and holds it in Copies, while
 * the source holds a StandAloneChanging EditData that lists the copy. Reloading runs in three
 * steps: BeginReloadObject may answer from the version cache or from local changes, then the
 * server is queried with settings from CreateLoadSettings, then EndReloadObject applies the data
 * or yields a replacement object when the server reports another class. The sync and async
 * variants follow the same steps in the same order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Configurations;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Resources.Strings;
using ClassObject = SelroLia.DOCs.Model.Classes.ClassObject;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References
{
    public partial class ReferenceObject : DesktopObject
    {
        /// <summary>
        /// Runs under a BeginChanges lock and clears Initializing first. For an object made from a
        /// Prototype whose links are loaded, it then finishes each still-initializing row of its
        /// table-like one-to-many links. Each such row is flagged IsCopiedWithMaster, gets its own
        /// creation event and leaves edit mode before the master's OnBeginChanges(true). When the
        /// parameter group has event handlers, it raises ReferenceObjectCreating with ForRevision
        /// in the context, then HierarchyLinkCreating once per captured link.
        /// </summary>
        internal virtual void RaiseReferenceObjectCreating(bool forRevision = false)
        {
            using (_editData.Lock(EditData.LockType.BeginChanges))
            {
                _editData.Initializing = false;

                // The hierarchy links are captured before any handler runs, so links that
                // ReferenceObjectCreating handlers add are left out of the HierarchyLinkCreating
                // pass; with no links the value is null and that pass does nothing.
                var links = _editData.Links.IsNullOrEmpty() ? null : _editData.Links.ToArray();

                if (Prototype != null && _links != null)
                {
                    foreach (var oneToMany in Links.ToMany.Links)
                    {
                        if (oneToMany?.IsTableOneToMany == true)
                        {
                            // The loop runs over an array snapshot, so changes to the row
                            // collection during the nested creation and EndChanges calls don't
                            // disturb the iteration.
                            foreach (var refObj in oneToMany.Objects.ToArray())
                            {
                                if (refObj.Initializing)
                                {
                                    // The flag is set before the row's own creation event, so
                                    // handlers and EndChanges for that row already see it marked
                                    // as copied with the master.
                                    refObj._editData.IsCopiedWithMaster = true;
                                    refObj.RaiseReferenceObjectCreating();
                                    refObj.EndChanges();
                                }
                            }
                        }
                    }
                }

                OnBeginChanges(true);

                if (Reference.ParameterGroup.EventHandlers != null)
                {
                    var context = new MacroContext(this);

                    context["ForRevision"] = forRevision;

                    Reference.ParameterGroup.EventHandlers.RaiseEvent(Events.ParameterGroupEvent.ReferenceObjectCreating, context, Reference);
                    // continueOnError is true here, so a macro that cancels on one link does not
                    // stop the event for the remaining links.
                    RaiseChangedLinksEvent(links, hl => Reference.ParameterGroup.EventHandlers.RaiseEvent(Events.ParameterGroupEvent.HierarchyLinkCreating, new MacroContext(this, hl), Reference), true);
                }
            }
        }

        /// <summary>
        /// Applies the callback to each non-deleted link through ModifyLink. With continueOnError
        /// set, a MacroException whose Cancel is true is collected and the loop goes on; any other
        /// exception, or any exception when continueOnError is false, leaves at once. Afterwards at
        /// most one warning is shown, taken from the first collected error with ShowMessage, and
        /// all collected errors are logged together. Example: three links, two of them cancelled,
        /// one with ShowMessage: both are collected, one warning appears and one AggregateException
        /// of two items is logged.
        /// </summary>
        private static void RaiseChangedLinksEvent(ICollection<ComplexHierarchyLink> links, Action<ComplexHierarchyLink> modifyHierarchyLink, bool continueOnError = false)
        {
            if (links.IsNullOrEmpty()) return;

            List<MacroException> errors = null;

            foreach (var l in links)
            {
                if (!l.IsDeleted)
                {
                    try
                    {
                        l.ModifyLink(modifyHierarchyLink, true);
                    }
                    catch (MacroException macroException) when (continueOnError && macroException.Cancel)
                    {
                        // The list is created only on the first collected error and sized to the
                        // link count, which is the most errors one call can collect.
                        errors = errors ?? new List<MacroException>(links.Count);
                        errors.Add(macroException);
                    }
                }
            }

            if (errors?.Count > 0)
            {
                var error = errors.FirstOrDefault(e => e.ShowMessage);

                if (error != null)
                {
                    ServerConnection.Callback.ShowMessage(error.Message, MessageDialogType.Warning);
                }

                // Errors are logged as one AggregateException under the event name, whether or not
                // any warning was shown.
                LogWriterLight.Instance.WriteToLogFile(new AggregateException(errors), "HierarchyLinkCreating");
            }
        }

        /// <summary>
        /// Attaches an EditData made elsewhere and throws if the object is already in edit mode. A
        /// non-null SaveSet marks the underlying object as modified. A null entry is put into
        /// Copies where a copy's source object would otherwise stand, and then the creation event
        /// is raised.
        /// </summary>
        internal void InitializeEditModeIndirect(EditData editData)
        {
            if (_editData != null) throw new InvalidOperationException();

            _editData = editData;

            if (editData.SaveSet != null)
            {
                _baseObject.IsModified = true;
            }

            _editData.Copies.Add((ReferenceObject)null);

            RaiseReferenceObjectCreating();
        }

        /// <summary>
        /// Hook called by BeginReloadObject just before a server reload is considered; the base
        /// does nothing.
        /// </summary>
        protected virtual void OnReloadObject(bool throwOnError, bool lockObject)
        {
        }

        /// <summary>
        /// Starts from a clone of the reference's load settings, so the shared defaults stay
        /// unchanged. It forces binary parameters on and adds what this object has already loaded,
        /// so a reload refreshes at least the same data.
        /// </summary>
        protected virtual LoadSettings GetLoadedParametersSettings()
        {
            var loadSettings = Reference.LoadSettings.Clone();

            loadSettings.LoadBinaryParameters = true;

            AppendLoadedParametersSettings(loadSettings);

            return loadSettings;
        }

        protected virtual async ValueTask<LoadSettings> GetLoadedParametersSettingsAsync(CancellationToken token = default)
        {
            var loadSettings = Reference.LoadSettings.Clone();

            loadSettings.LoadBinaryParameters = true;

            await AppendLoadedParametersSettingsAsync(loadSettings, token).ConfigureAwait(false);

            return loadSettings;
        }

        /// <summary>
        /// Adds each loaded parameter except system ones. It also adds the relation group of each
        /// loaded one-to-one link, but only when the one-to-one links were loaded at all; otherwise
        /// no relation is added.
        /// </summary>
        internal void AppendLoadedParametersSettings(LoadSettings loadSettings)
        {
            foreach (var p in ParameterValues.Container.GetLoaded())
            {
                if (!p.ParameterInfo.IsSystem)
                {
                    loadSettings.Add(p.ParameterInfo);
                }
            }

            if (_links != null && _links.IsOneToOneLoaded)
            {
                foreach (var oneToOne in _links.ToOne)
                {
                    if (oneToOne.IsLoaded)
                    {
                        loadSettings.AddRelation(oneToOne.LinkGroup);
                    }
                }
            }
        }

        /// <summary>
        /// Same selection as AppendLoadedParametersSettings, except that relations are added
        /// through the awaited AddRelationAsync.
        /// </summary>
        internal async ValueTask AppendLoadedParametersSettingsAsync(LoadSettings loadSettings, CancellationToken token = default)
        {
            foreach (var p in ParameterValues.Container.GetLoaded())
            {
                if (!p.ParameterInfo.IsSystem)
                {
                    loadSettings.Add(p.ParameterInfo);
                }
            }

            if (_links != null && _links.IsOneToOneLoaded)
            {
                foreach (var oneToOne in _links.ToOne)
                {
                    if (oneToOne.IsLoaded)
                    {
                        await loadSettings.AddRelationAsync(oneToOne.LinkGroup, token).ConfigureAwait(false);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a three-state answer for ReloadObject. false with actualObject set means a
        /// versioned reference holds this non-actual version in its cache, so the cached object is
        /// used and no server call is made. true means the object has local changes, which are kept
        /// and not reloaded. null means the caller must load from the server.
        /// </summary>
        internal bool? BeginReloadObject(bool throwOnError, bool lockObject, out ReferenceObject actualObject)
        {
            if (Reference.Cache.SupportVersions && !IsActualVersion && Reference.Cache.TryGetVersionUnsafe(Id, _baseObject.ObjectInfo.Version, out actualObject)) return false;

            OnReloadObject(throwOnError, lockObject);
            actualObject = null;

            // OnReloadObject runs before IsChanged is read, so anything the hook changes is
            // reflected in the answer.
            return IsChanged ? true : default(bool?);
        }

        /// <summary>
        /// Returns early with BeginReloadObject's answer when it has one. Otherwise it fetches the
        /// object with the given or derived settings and lets EndReloadObject apply it. A server
        /// lock is requested only when lockObject is true and the parameter group does not support
        /// desktops.
        /// </summary>
        internal bool ReloadObject(bool throwOnError, bool lockObject, out ReferenceObject actualObject, LoadSettings loadSettings = null)
        {
            bool? result = BeginReloadObject(throwOnError, lockObject, out actualObject);
            if (result != null) return result.Value;

            LoadSettings settings = loadSettings ?? GetLoadedParametersSettings();

            ReferenceDataObject data;

            try
            {
                var dataSettings = CreateLoadSettings(settings);

                // Sets LoadVersion back to 0 after CreateLoadSettings, replacing any version
                // number it set for non-actual objects; the state filter it built stays in place.
                dataSettings.LoadVersion = 0;

                data = Reference.Connection.Server.GetReferenceDataObject(Reference.Id, _baseObject.GetServerKey(), dataSettings, lockObject && !Reference.ParameterGroup.SupportsDesktop);
            }
            catch (ObjectLockErrorException lockException)
            {
                // Before the lock error is rethrown unchanged, it records whether the object still
                // exists, so callers can tell a locked object from a deleted one.
                lockException.Deleted = !_baseObject.CheckExistence(true);

                throw;
            }

            // updateHasChildren is true only when HasChildren was already known, the same
            // condition under which CreateLoadSettings asked the server for the children count.
            return EndReloadObject(data, settings, throwOnError, out actualObject, _baseObject.ObjectInfo.HasChildren != null);
        }

        /// <summary>
        /// Returns the success flag and the replacement object as a tuple, since an async method
        /// cannot have out parameters; otherwise it follows ReloadObject step by step.
        /// </summary>
        internal async ValueTask<(bool, ReferenceObject)> ReloadObjectAsync(bool throwOnError, bool lockObject, LoadSettings loadSettings = null, CancellationToken token = default)
        {
            bool? result = BeginReloadObject(throwOnError, lockObject, out var actualObject);
            if (result != null) return (result.Value, actualObject);

            LoadSettings settings = loadSettings ?? await GetLoadedParametersSettingsAsync(token).ConfigureAwait(false);

            ReferenceDataObject data;

            try
            {
                var dataSettings = CreateLoadSettings(settings);

                dataSettings.LoadVersion = 0;

                data = await Reference.Connection.Server.GetReferenceDataObjectAsync(Reference.Id, _baseObject.GetServerKey(), dataSettings, lockObject && !Reference.ParameterGroup.SupportsDesktop, token).ConfigureAwait(false);
            }
            catch (ObjectLockErrorException lockException)
            {
                lockException.Deleted = !_baseObject.CheckExistence(true);

                throw;
            }

            var endResult = EndReloadObject(data, settings, throwOnError, out actualObject, _baseObject.ObjectInfo.HasChildren != null);

            return (endResult, actualObject);
        }

        /// <summary>
        /// Converts the settings to server form and asks for the children count only when
        /// HasChildren is already known. For an Unactual or non-actual-version object it requests
        /// that exact version and only the state value equal to the current state. Otherwise it
        /// requests every state value contained as a flag in the current state, and a zero-valued
        /// member, if any, always matches because HasFlag of zero is true.
        /// </summary>
        private DataLoadSettings CreateLoadSettings(LoadSettings loadSettings)
        {
            var dataSettings = loadSettings.ToServerSettings(true);

            dataSettings.LoadChildrenCount = _baseObject.ObjectInfo.HasChildren != null;

            if (_baseObject.ObjectInfo.State == ReferenceDataObject.States.Unactual || !_baseObject.ObjectInfo.IsActualVersion)
            {
                dataSettings.LoadVersion = _baseObject.ObjectInfo.Version;

                dataSettings.States = AdvancedEnumsExtensions.EnumHelper<ReferenceDataObject.States>.AllValues.Where(v => v == _baseObject.ObjectInfo.State).ToList();
            }
            else
            {
                dataSettings.States = AdvancedEnumsExtensions.EnumHelper<ReferenceDataObject.States>.AllValues.Where(v => _baseObject.ObjectInfo.State.HasFlag(v)).ToList();
            }

            return dataSettings;
        }

        /// <summary>
        /// A null data object means the object was not found: it returns false, or throws when
        /// throwOnError is set. When classes are supported and the server reports another class, a
        /// new instance of that class is made. If it has the same CLR type, this object just takes
        /// over the new class and is updated in place. Otherwise this object is marked not actual
        /// in favour of the new instance, which receives the data and is handed back through
        /// actualObject. The result is true in both cases.
        /// </summary>
        internal bool EndReloadObject(ReferenceDataObject dataObject, LoadSettings loadSettings, bool throwOnError, out ReferenceObject actualObject, bool updateHasChildren)
        {
            actualObject = null;

            if (dataObject == null)
            {
                if (!throwOnError) return false;

                throw new ObjectNotFoundException(Strings.Messages.LoadObjectFromServerError);
            }

            //Если класс изменился во время загрузки объекта внутри attempt'а
            if (Reference.ParameterGroup.SupportsClasses && Class.GetServerId() != dataObject.ClassId)
            {
                actualObject = Reference.CreateInstanceOfReferenceObject(dataObject.ClassId);

                // No instance can be made for the reported class, so the reload ends as failed
                // without touching this object.
                if (actualObject == null) return false;

                if (actualObject.GetType() == GetType())
                {
                    Class = actualObject.Class;

                    actualObject = null;
                }
                else
                {
                    SetNotActual(actualObject, true);

                    // The fresh instance is filled without updating HasChildren, unlike the
                    // in-place update below, which follows updateHasChildren.
                    actualObject._baseObject.UpdateFromReferenceDataObject(dataObject, loadSettings, false, false);
                }
            }

            if (actualObject == null)
            {
                _baseObject.UpdateFromReferenceDataObject(dataObject, loadSettings, false, updateHasChildren);

                // Only an in-place update clears IsNotActual; when a replacement was produced,
                // this object stays marked as not actual.
                IsNotActual = false;
            }

            return true;
        }

        /// <returns>
        /// Возвращает объет версии состояния объекта на момент проведения операции редактирования, в котором
        /// будут доступны все параметры и связи.
        /// </returns>
        public ReferenceObject BeginStandAloneChanges()
        {
            // Throwing form: any failed check raises an exception, although a veto from
            // OnBeginingChanges still yields null.
            return BeginStandAloneChanges(null);
        }

        /// <summary>
        /// Non-throwing form: the checks that honour throwOnError make it return false with a null
        /// object instead of throwing.
        /// </summary>
        public bool TryBeginStandAloneChanges(ComplexHierarchyLink hierarchyLink, out ReferenceObject referenceObject)
        {
            referenceObject = BeginStandAloneChanges(hierarchyLink, false);

            return !ReferenceEquals(referenceObject, null);
        }

        /// <returns>
        /// Возвращает объет версии состояния объекта на момент проведения операции редактирования, в котором
        /// будут доступны все параметры и связи.
        /// </returns>
        public ReferenceObject BeginStandAloneChanges(ComplexHierarchyLink hierarchyLink)
        {
            return BeginStandAloneChanges(hierarchyLink, true);
        }

        /// <summary>
        /// Makes an editable clone of this object. If not yet in edit mode, OnBeginingChanges may
        /// veto it, which returns null. An object already in edit mode must be a stand-alone
        /// original, and a non-actual object is refused, reporting the current object from
        /// Reference.Find. A first call reloads and validates before cloning. An original that is
        /// already stand-alone changing skips the reload and appends each further copy to its
        /// Copies.
        /// </summary>
        private ReferenceObject BeginStandAloneChanges(ComplexHierarchyLink hierarchyLink, bool throwOnError)
        {
            if (_editData == null)
            {
                if (!OnBeginingChanges()) return null;
            }

            if (_editData != null && !StandAloneChanging)
            {
                if (!throwOnError) return null;

                throw new InvalidOperationException(Strings.Messages.CantCreateCopyOfObjectNotInEditModeError);
            }

            if (IsNotActual)
            {
                if (!throwOnError) return null;

                throw new ObjectNotActualException(this, Reference.Find(Id));
            }

            if (_editData == null)
            {
                ReloadForStandAloneChange(throwOnError);
                //Сделано после ReloadForStandAloneChange тк эта функция может сбросить флаг IsMaster
                ValidateEdit(throwOnError);
            }

            var standAloneCopy = Clone();

            // The hierarchy link is moved to the copy only when this object is its child, so edits
            // made through the link act on the copy.
            if (hierarchyLink != null && hierarchyLink.ChildObject == this)
            {
                hierarchyLink.ChangeChildObject(standAloneCopy);
            }

            // The copy's EditData points back to this object, and the source is its first Copies
            // entry; ApplyChanges then sees a count of one on the copy and saves it directly.
            standAloneCopy._editData = new EditData { ChangingObject = this, HierarchyLink = hierarchyLink };
            standAloneCopy._editData.Copies.Add(this);

            if (_editData == null)
            {
                // A new StandAloneChanging EditData is made only on the first copy; later copies
                // reuse the existing one.
                _editData = new EditData { StandAloneChanging = true };
            }

            _editData.Copies.Add(standAloneCopy);


            using (standAloneCopy._editData.Lock(EditData.LockType.BeginChanges))
            {
                // OnBeginChanges runs under the copy's BeginChanges lock and receives whether the
                // source is still an unsaved added object.
                standAloneCopy.OnBeginChanges(IsAdded);
            }

            return standAloneCopy;
        }

        /// <summary>
        /// Refreshes this object before a stand-alone edit; unsaved objects with Id 0 are skipped.
        /// A non-master object must still be in the reloaded object list of the reference. The
        /// reload replaces the data, and an object with no local changes also has its links reset
        /// so they are read again. With throwOnError false, each failed check returns early without
        /// raising.
        /// </summary>
        private void ReloadForStandAloneChange(bool throwOnError)
        {
            if (Id == 0) return;

            // Требуется дополнительная проверка тк IsMaster может сброситься внутри ReloadObject
            if (!IsMaster)
            {
                Reference.Objects.Load();

                if (!Reference.Objects.Contains(this))
                {
                    if (!throwOnError) return;

                    throw new ObjectNotActualException(this, null);
                }
            }
            // The server lock is requested only for master objects, using IsMaster as it stands
            // after the membership check above.
            ReloadObject(throwOnError, IsMaster, out var updatedObject);

            // A replacement object means the class changed on the server to one with another CLR
            // type, so editing this instance is refused.
            if (updatedObject != null)
            {
                if (!throwOnError) return;

                throw new ObjectNotActualException(this, updatedObject);
            }

            if (!IsChanged)
            {
                ResetLinks();
            }
        }

        /// <summary>
        /// Async counterpart of ReloadForStandAloneChange that always throws on a failed check,
        /// since it has no throwOnError parameter.
        /// </summary>
        private async ValueTask ReloadForStandAloneChangeAsync(CancellationToken token)
        {
            if (Id == 0) return;

            // Требуется дополнительная проверка тк IsMaster может сброситься внутри ReloadObject
            if (!IsMaster)
            {
                await Reference.Objects.LoadAsync(token).ConfigureAwait(false);

                if (!Reference.Objects.Contains(this))
                {
                    throw new ObjectNotActualException(this, null);
                }
            }

            var (_, updatedObject) = await ReloadObjectAsync(true, IsMaster, null, token).ConfigureAwait(false);

            if (updatedObject != null)
            {
                throw new ObjectNotActualException(this, updatedObject);
            }

            if (!IsChanged)
            {
                ResetLinks();
            }
        }

        /// <summary>
        /// Начинает действие с объектом. После окончания действия требуется вызвать метод ApplyChanges() или CancelChanges()
        /// </summary>
        public virtual ReferenceObject BeginChanges(ClassObject newClass)
        {
            return BeginChangesCore(newClass);
        }

        public virtual ValueTask<ReferenceObject> BeginChangesAsync(ClassObject newClass, CancellationToken token = default)
        {
            return BeginChangesCoreAsync(newClass, token);
        }

        /// <summary>
        /// Changes the class by building a new instance of newClass that holds this object's copied
        /// data and is in edit mode with ChangingObject set to this. This object gets a
        /// StandAloneChanging EditData listing the copy. It returns null when OnBeginingChanges or
        /// CanChangeClass vetoes, and throws if newClass equals the current class or the object is
        /// already in edit mode. The ReferenceObjectClassChanging event then gets the copy as its
        /// object and this object under SourceObject.
        /// </summary>
        internal ReferenceObject BeginChangesCore(ClassObject newClass)
        {
            if (newClass == null) throw new ArgumentNullException(nameof(newClass));

            if (_editData == null)
            {
                if (!OnBeginingChanges()) return null;
            }

            ReloadForStandAloneChange(true);

            ReferenceObject referenceObject = null;

            try
            {
                if (!ValidateChangeClass(newClass)) return null;

                if (newClass == Class) throw new ArgumentException(Strings.Messages.ChangeClassError);

                if (_editData != null) throw new InvalidOperationException();

                ValidateEdit(true);

                referenceObject = Reference.CreateInstanceOfReferenceObject(newClass);

                referenceObject = referenceObject ?? throw new ArgumentException(string.Format(Strings.Messages.ClassObjectIsNotSupportedError, newClass), nameof(newClass));

                referenceObject.Class = newClass;

                CopyTo(referenceObject);

                // The copy is marked modified so that the class change alone counts as a change.
                referenceObject._baseObject.IsModified = true;

                referenceObject._editData = new EditData { ChangingObject = this };
                referenceObject._editData.Copies.Add(this);

                _editData = new EditData { StandAloneChanging = true };
                _editData.Copies.Add(referenceObject);

                using (referenceObject._editData.Lock(EditData.LockType.BeginChanges))
                {
                    referenceObject.OnBeginChanges(false);
                }

                RaiseEvent(() =>
                {
                    var context = new MacroContext(referenceObject);

                    context["SourceObject"] = this;

                    Reference.ParameterGroup.EventHandlers.RaiseEvent(Events.ParameterGroupEvent.ReferenceObjectClassChanging, context, Reference);
                });

                return referenceObject;
            }
            catch
            {
                // On any failure inside the try block, Unlock is called and the copy's edit mode
                // is cancelled if it was already entered; the original exception is then rethrown.
                Unlock();

                if (referenceObject?.Changing ?? false)
                {
                    referenceObject.CancelChanges();
                }

                throw;
            }
        }

        /// <summary>
        /// Async mirror of BeginChangesCore: the reload, unlock and cancel steps are awaited, and
        /// the rest runs synchronously in the same order.
        /// </summary>
        internal async ValueTask<ReferenceObject> BeginChangesCoreAsync(ClassObject newClass, CancellationToken token)
        {
            if (newClass == null) throw new ArgumentNullException(nameof(newClass));

            if (_editData == null)
            {
                if (!OnBeginingChanges()) return null;
            }

            await ReloadForStandAloneChangeAsync(token).ConfigureAwait(false);

            ReferenceObject referenceObject = null;

            try
            {
                if (!ValidateChangeClass(newClass)) return null;

                if (newClass == Class) throw new ArgumentException(Strings.Messages.ChangeClassError);

                if (_editData != null) throw new InvalidOperationException();

                ValidateEdit(true);

                referenceObject = Reference.CreateInstanceOfReferenceObject(newClass);

                referenceObject = referenceObject ?? throw new ArgumentException(string.Format(Strings.Messages.ClassObjectIsNotSupportedError, newClass), nameof(newClass));

                referenceObject.Class = newClass;

                CopyTo(referenceObject);

                referenceObject._baseObject.IsModified = true;

                referenceObject._editData = new EditData { ChangingObject = this };
                referenceObject._editData.Copies.Add(this);

                _editData = new EditData { StandAloneChanging = true };
                _editData.Copies.Add(referenceObject);

                using (referenceObject._editData.Lock(EditData.LockType.BeginChanges))
                {
                    referenceObject.OnBeginChanges(false);
                }

                RaiseEvent(() =>
                {
                    var context = new MacroContext(referenceObject);

                    context["SourceObject"] = this;

                    Reference.ParameterGroup.EventHandlers.RaiseEvent(Events.ParameterGroupEvent.ReferenceObjectClassChanging, context, Reference);
                });

                return referenceObject;
            }
            catch
            {
                await UnlockAsync(token).ConfigureAwait(false);

                if (referenceObject?.Changing ?? false)
                {
                    await referenceObject.CancelChangesAsync(token).ConfigureAwait(false);
                }

                throw;
            }
        }

        /// <summary>
        /// Throws for most incompatibilities and otherwise returns CanChangeClass. The class must
        /// belong to the reference and not be abstract, and the object must already be saved. In a
        /// hierarchy, every parent, or the single parent in non-complex hierarchies, must accept
        /// newClass as a child, and newClass must accept every current child. A table row's new
        /// class must list the master's class among its master classes.
        /// </summary>
        private bool ValidateChangeClass(ClassObject newClass)
        {
            ValidateClassObject(newClass);

            if (_baseObject.IsAdded)
            {
                throw new InvalidOperationException(Strings.Messages.ChangeNotSavedObjectClassError);
            }

            if (Reference.ParameterGroup.IsReference)
            {
                if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.None)
                {
                    if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
                    {
                        foreach (var p in Parents)
                        {
                            if (!p.CanCreateChildObject(newClass))
                                throw new NewClassNotCompatibleWithParentObjectException(newClass, p);
                        }
                    }
                    else
                    {
                        if (Parent != null && !Parent.CanCreateChildObject(newClass))
                            throw new NewClassNotCompatibleWithParentObjectException(newClass, Parent);
                    }

                    foreach (var c in Children)
                    {
                        if (!newClass.CanCreateChildObject(c.Class))
                            throw new NewClassNotCompatibleWithChildObjectException(newClass, c);
                    }
                }
            }
            else if (Reference.ParameterGroup.IsTableOneToMany)
            {
                if (!newClass.MasterObjectClasses.Contains(MasterObject.Class))
                    throw new NewClassNotCompatibleWithParentObjectException(newClass, MasterObject);
            }

            // Only one-to-many tables that newClass also has are checked, and each of their rows
            // must accept newClass as its master class; tables newClass lacks are not checked.
            foreach (var g in Class.OneToManyTables)
            {
                if (newClass.GetRelations().Contains(g))
                {
                    foreach (var c in GetObjects(g))
                    {
                        if (!c.Class.MasterObjectClasses.Contains(newClass))
                            throw new NewClassNotCompatibleWithChildObjectException(newClass, c);
                    }
                }
            }

            // Saved objects are reloaded here before the class transition check, following the
            // same steps as ReloadForStandAloneChange but always throwing.
            if (_baseObject.Id > 0)
            {
                // Требуется дополнительная проверка тк IsMaster может сброситься внутри ReloadObject
                if (!IsMaster)
                {
                    Reference.Objects.Load();

                    if (!Reference.Objects.Contains(this))
                    {
                        throw new ObjectNotActualException(this, null);
                    }
                }

                ReloadObject(true, IsMaster, out var updatedObject);

                if (updatedObject != null)
                {
                    throw new ObjectNotActualException(this, updatedObject);
                }

                if (!IsChanged)
                {
                    ResetLinks();
                }
            }

            // Nomenclature types skip the CanChangeTo rule for class transitions.
            if (!(Class is Nomenclature.NomenclatureType) && !Class.CanChangeTo(newClass))
                throw new CanNotChangeObjectClassException(Class, newClass);

            return CanChangeClass(newClass, true);
        }

        /// <summary>
        /// Throws ArgumentException when the reference has no classes, when newClass is not among
        /// its classes, or when newClass is abstract.
        /// </summary>
        private void ValidateClassObject(ClassObject newClass)
        {
            if (!Reference.ParameterGroup.SupportsClasses)
            {
                throw new ArgumentException(string.Format(Strings.Messages.ReferenceNotSupportsClassesError, Reference.ParameterGroup), nameof(newClass));
            }

            if (!Reference.Classes.AllClasses.Contains(newClass))
            {
                throw new ArgumentException(string.Format(Strings.Messages.NotContainsClassError, Reference.ParameterGroup, newClass), nameof(newClass));
            }

            if (newClass.IsAbstract)
            {
                throw new ArgumentException(Strings.Messages.CreateObjectWithAbstractClassError, nameof(newClass));
            }
        }

        /// <summary>
        /// Extension point for subclasses to veto a class change; the base allows every change.
        /// ValidateChangeClass passes throwOnError as true.
        /// </summary>
        protected virtual bool CanChangeClass(ClassObject newClass, bool throwOnError)
        {
            return true;
        }

        //Вызывается при смене класса, когда на диске нет объекта на который можно ссылаться
        internal void GenerateObjectId()
        {
            // Only a master object that has not been saved yet may get a server identity here.
            if (!(IsMaster && _baseObject.IsAdded))
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.ObjectIsNotReferenceObjectError, this));
            }

            // Partial is set before the object is filled into the server object; ApplyChanges uses
            // this flag to let a single-copy object inside a SaveSet apply.
            _baseObject.ObjectInfo.Partial = true;

            var serverObject = new ReferenceDataObject();

            _baseObject.Fill(serverObject);

            serverObject.GroupId = Reference.Id;

            if (CanHaveStructureTypeId())
            {
                // The structure type is the active structure's Id, or 0 when there is none.
                serverObject.StructureTypeId = Reference.ConfigurationSettings.ActiveStructure?.Id ?? 0;
            }

            if (Class != null)
            {
                serverObject.ClassId = Class.GetServerId();
            }

            // A retry handler is supplied only when the reference allows retrying requests on
            // deadlock; otherwise null is passed.
            var requestHandler = Reference.CanRetryRequestOnDeadlock ? new RequestHandler(3, 50) : null;

            serverObject = Reference.Connection.Server.CreateReferenceData(
                serverObject,
                new Internal.Connection.ModelCallContext(requestHandler));

            serverObject.ClientViewId = Reference.Connection.ClientView.Id;

            // The server's result, stamped with this client view, is applied through OnSave as if
            // the object had been saved.
            OnSave(serverObject, false, false);
        }

        /// <summary>
        /// Async mirror of GenerateObjectId that passes the token in the call context of the create
        /// request.
        /// </summary>
        internal async ValueTask GenerateObjectIdAsync(CancellationToken token)
        {
            if (!(IsMaster && _baseObject.IsAdded))
            {
                throw new InvalidOperationException(string.Format(Strings.Messages.ObjectIsNotReferenceObjectError, this));
            }

            _baseObject.ObjectInfo.Partial = true;

            var serverObject = new ReferenceDataObject();

            _baseObject.Fill(serverObject);

            serverObject.GroupId = Reference.Id;

            if (CanHaveStructureTypeId())
            {
                serverObject.StructureTypeId = Reference.ConfigurationSettings.ActiveStructure?.Id ?? 0;
            }

            if (Class != null)
            {
                serverObject.ClassId = Class.GetServerId();
            }

            var requestHandler = Reference.CanRetryRequestOnDeadlock ? new RequestHandler(3, 50) : null;

            serverObject = await Reference.Connection.Server.CreateReferenceDataAsync(
                serverObject,
                new Internal.Connection.ModelCallContext(token, requestHandler)).ConfigureAwait(false);

            serverObject.ClientViewId = Reference.Connection.ClientView.Id;

            OnSave(serverObject, false, false);
        }

        /// <summary>
        /// Подтверждает изменения объекта.
        /// </summary>
        public bool ApplyChanges()
        {
            // Requires edit mode and refuses a sole-copy, non-partial object that belongs to a
            // SaveSet. The class must match the ChangingObject's class, so copies made by
            // BeginChanges with a new class are rejected. ApplyingChanges handlers may veto, which
            // returns false. Loaded rows of one-to-many tables that are in edit mode are applied
            // first.
            ValidateChanging();

            if (_editData.Copies.Count == 1 && !_baseObject.ObjectInfo.Partial && _editData.SaveSet != null)
            {
                throw new InvalidOperationException(Strings.Messages.ReferenceObjectIsInSaveSetError);
            }

            if (ChangingObject.Class != Class) throw new InvalidOperationException();

            if (!RaiseOnApplyingChanges(false)) return false;

            bool result;

            using (_editData.Lock(EditData.LockType.ApplyChanges))
            {
                if (_links != null && _links.IsOneToManyLoaded)
                    foreach (var link in _links.ToMany.OfType<OneToManyTable>())
                        for (int i = 0; i < link.Objects.CountLoaded; i++)
                            link.Objects[i].EditableObject?.ApplyChanges();

                // The result reports whether there were changes; it is taken after the rows are
                // applied, so row changes are counted.
                result = IsChanged;

                // A direct save happens only with exactly one Copies entry, as on a copy from
                // BeginStandAloneChanges, whose single entry is its source. After a successful
                // save the pending parent and prototype data are cleared; a failed save returns
                // false and leaves the copies untouched.
                if (_editData.Copies.Count == 1 & result)
                {
                    if (!Save(true, true))
                    {
                        return false;
                    }

                    _editData.NewParent = null;
                    _editData.Prototype = null;
                    _editData.PrototypeId = 0;
                }
            }

            // After the changes are applied, with or without a save, the last Copies entry is
            // replaced by an EditingObjectCopy of a fresh clone, which records the applied state.
            _editData.Copies[_editData.Copies.Count - 1] = new EditingObjectCopy(Clone());

            return result;
        }

        /// <summary>
        /// Mirrors ApplyChanges step by step, with the save awaited through SaveAsync.
        /// </summary>
        public async ValueTask<bool> ApplyChangesAsync(CancellationToken token = default)
        {
            ValidateChanging();

            if (_editData.Copies.Count == 1 && !_baseObject.ObjectInfo.Partial && _editData.SaveSet != null)
            {
                throw new InvalidOperationException(Strings.Messages.ReferenceObjectIsInSaveSetError);
            }

            if (ChangingObject.Class != Class) throw new InvalidOperationException();

            if (!RaiseOnApplyingChanges(false)) return false;

            bool result;

            using (_editData.Lock(EditData.LockType.ApplyChanges))
            {
                if (_links != null && _links.IsOneToManyLoaded)
                {
                    foreach (var link in _links.ToMany.OfType<OneToManyTable>())
                    {
                        for (int i = 0; i < link.Objects.CountLoaded; i++)
                        {
                            link.Objects[i].EditableObject?.ApplyChanges();
                        }
                    }
                }

                result = IsChanged;

                if (_editData.Copies.Count == 1 & result)
                {
                    if (!await SaveAsync(true, true, token).ConfigureAwait(false))
                    {
                        return false;
                    }

                    _editData.NewParent = null;
                    _editData.Prototype = null;
                    _editData.PrototypeId = 0;
                }
            }

            _editData.Copies[_editData.Copies.Count - 1] = new EditingObjectCopy(Clone());

            return result;
        }
    }
}
