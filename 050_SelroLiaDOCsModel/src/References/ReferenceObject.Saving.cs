/*
 * Saves a reference object and reports its check-out state. Save and SaveAsync return true at once
 * when nothing changed and false when a saving hook vetoes. Otherwise they call OnSaving to
 * validate and build a transport data object, then take one of two paths. For a master object
 * saved to the server, the data goes to the server to be created or updated, and OnSave applies
 * the reply. A slave object is only placed into its parent's loaded list. PreventChange is set
 * inside OnSaving and cleared in each save's finally block, even when validation or the server
 * call throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Internal.Connection;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.RPC.Client;
using SelroLia.DOCs.Resources;
using Strings = SelroLia.DOCs.Resources.Strings;
using AnyReferenceLink = SelroLia.DOCs.Model.References.Links.AnyReferenceLink;
using GroupActivityStatus = SelroLia.DOCs.Model.Structure.GroupActivityStatus;
using LinkType = SelroLia.DOCs.Model.Structure.LinkType;
using ParameterGroupEvent = SelroLia.DOCs.Model.References.Events.ParameterGroupEvent;
using RequestHandler = SelroLia.DOCs.RPC.Client.RequestHandler;

namespace SelroLia.DOCs.Model.References
{
	#region Public Members

	public partial class ReferenceObject : DesktopObject
	{
	#region OnSavingAsync

		/// <summary>
		/// The default simply wraps the synchronous OnSaving hook; overrides can run asynchronous
		/// pre-save checks, and returning false makes RaiseSavingAsync, and so SaveAsync, return
		/// false.
		/// </summary>
		[CLSCompliant(false)]
		protected virtual ValueTask<bool> OnSavingAsync(CancellationToken token)
		{
			return new ValueTask<bool>(OnSaving());
		}

	#endregion

		#region ReferenceObject Members

		/// <summary>
		/// Only a slave reference has a master; for any other reference Master is null, and so are
		/// MasterObject and MasterHierarchyLink.
		/// </summary>
		public DesktopObject Master => Reference.IsSlave ? Reference.LinkInfo.Master : null;
		/// <summary>
		/// MasterObject and MasterHierarchyLink are plain as-casts of the same Master value, so at
		/// most one of them is non-null.
		/// </summary>
		public ReferenceObject MasterObject => Master as ReferenceObject;
		public ComplexHierarchyLink MasterHierarchyLink => Master as ComplexHierarchyLink;
		/// <summary>
		/// Save uses this flag to choose between the server round trip (master) and the in-memory
		/// slave path.
		/// </summary>
		public bool IsMaster => Reference.ParameterGroup.IsReference;

		public ReferenceObjectCollection Versions
		{
			// The versions collection is created on first access, backed by an
			// ObjectVersionsLoader for this object, and reused from _versions afterwards.
			get { return _versions ?? (_versions = Reference.CreateReferenceObjectCollection(new ObjectVersionsLoader(this))); }
		}

		protected internal bool PreventChange
		{
			// Reads false when the object has no edit data; the setter silently does nothing in
			// that case.
			get { return _editData != null && _editData.PreventChange; }
			internal set { if (_editData != null) _editData.PreventChange = value; }
		}

		/// <summary>
		/// Marks this instance stale. When a replacement is given, the replacement is swapped into
		/// every loaded collection that holds this instance; without one, the loaded child lists
		/// are cleared instead.
		/// </summary>
		internal void SetNotActual(ReferenceObject actualObject, bool addInCache = true)
		{
			if (actualObject != null)
			{
				if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
				{
					Parents._loader.Replace(this, actualObject);
					Children._loader.Replace(this, actualObject);
				}
				else
				{
					// A top-level object reached through an any-reference link is held by that
					// link's loader rather than by the root's children, so the swap must happen
					// there.
					if (_baseObject.Parent?.IsRoot == true && Reference.LinkInfo?.IsAnyReference == true)
						(Reference.LinkInfo as AnyReferenceLink).Loader.Replace(this, actualObject);
					else
					{
						_baseObject.Parent?.Children?.Replace(this, actualObject);

						// Only children that are already loaded are re-pointed to the replacement
						// as their parent.
						if (Children?.CountLoaded > 0)
							foreach (var co in Children._loader.GetObjects(false))
								co._baseObject.Parent = actualObject;
					}
				}

				// An object with Id 0 has not been created on the server yet, so its replacement
				// is not cached.
				if (addInCache && Id > 0)
					Reference.Cache.Add(actualObject);
			}
			else
			{
				if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
					_children?.Clear();
				else
					_baseObject.Parent?._children?.Clear();
			}

			// Set on both branches, after the collections have been updated.
			IsNotActual = true;
		}

		internal override void ValidateChanging()
		{
			ValidateChanging(false);
		}

		/// <summary>
		/// Passing cancelChanges as true skips the PreventChange test, so an edit can still be
		/// cancelled while a save holds the object locked; the overload above always passes false.
		/// </summary>
		internal void ValidateChanging(bool cancelChanges)
		{
			// Объект должен редактироваться
			if (!Changing) throw new InvalidOperationException(Strings.Messages.CallBeginChangesToEditObjectMessage);
			// Сохранение объекта не должно быть запрещено
			if (!cancelChanges && PreventChange) throw new InvalidOperationException(Strings.Messages.EditSavingObjectError);
		}

		/// <summary>
		/// Synchronous save. Returns true when unchanged or saved and false when RaiseSaving
		/// vetoes; validation and server failures surface as exceptions, after the finally block
		/// has reset PreventChange.
		/// </summary>
		private bool Save(bool applyChanges, bool toServer)
		{
			// Если объект не был изменен, то сохранение ставим в успешное завершение
			if (!IsChanged)
				return true;

			bool isAdded = false;

			try
			{
				if (!RaiseSaving(toServer))
					return false;

				// forceCheckUnique is false here; uniqueness is still checked inside ValidateSave
				// unless a check list is supplied.
				var data = OnSaving(false, applyChanges, toServer, _baseObject.ObjectInfo.Partial);

				// Captured before OnSave runs, because OnSave resets the added state.
				isAdded = BaseObject.IsAdded;

				if (isAdded)
				{
					// Only new objects get a structure type, and it becomes 0 when no structure is
					// active.
					if (data != null && CanHaveStructureTypeId())
						data.StructureTypeId = Reference.ConfigurationSettings.ActiveStructure?.Id ?? 0;
				}

				if (IsMaster)
				{
					if (toServer)
					{
						// OnSaving builds data for every master saved to the server, so null here
						// means the link's OnBeforeObjectAdded refused the attachment.
						if (data == null)
							throw new InvalidOperationException();

						// A deadlock-retrying handler is passed only when the reference allows
						// retries; otherwise the call context gets null.
						var handler = Reference.CanRetryRequestOnDeadlock ? new RequestHandler(3, 50) : null;

						if (_baseObject.IsAdded)
							data = Reference.Connection.Server.CreateReferenceData(data, new ModelCallContext(handler));
						else
						{
							// onlineOnly is true only for a plain save (applyChanges false) in a
							// group without desktop support.
							var onlineOnly = applyChanges == false && Reference.ParameterGroup.SupportsDesktop == false;
							// The fault callback turns an ObjectNotUnique server fault into
							// ObjectNotUniqueException; any other fault type is not handled by the
							// callback.
							data = Reference.Connection.Server.UpdateReferenceData(Reference.Id, data,
								null, onlineOnly,
								new ModelCallContext(handler, (type, e) => { if (type == FaultType.ObjectNotUnique) throw new ObjectNotUniqueException(Reference.Connection, e); }));
						}
					}

					// When toServer is false, data is still null here, so OnSave only updates
					// local state and skips the server-data refresh.
					OnSave(data, toServer, _baseObject.ObjectInfo.Partial);
				}
				else
				{
					// Slave path: the cast assumes the parent's children loader is an
					// ObjectListLoader and throws InvalidCastException if it is not.
					var loader = (ObjectListLoader)_baseObject.Parent.Children._loader;
					if (IsAdded)
					{
						// The object stops counting as new but stays marked modified.
						_baseObject.IsAdded = false;
						_baseObject.IsModified = true;

						// Objects flagged as copied with their master are not added to the list
						// here.
						if (!_editData.IsCopiedWithMaster)
							loader.AddObject(this);
					}

					// When editing happens on a separate copy, the class and values are written
					// back to the edited instance.
					if (ChangingObject != this)
					{
						ChangingObject.Class = Class;
						CopyTo(ChangingObject);
					}

					// Sorting is skipped for a list that has not been loaded.
					if (loader.State != LoadState.NotLoaded)
						loader.Sort(Reference.LoadSettings);


					RaiseSaved(isAdded);
				}
			}
			finally
			{
				PreventChange = false;
			}

			return true;
		}

		/// <summary>
		/// Mirrors Save but awaits the asynchronous hook and server calls and passes the token to
		/// them. It also stamps the active design context on the data, which Save does not.
		/// </summary>
		private async ValueTask<bool> SaveAsync(bool applyChanges, bool toServer, CancellationToken token)
		{
			// Если объект не был изменен, то сохранение ставим в успешное завершение
			if (!IsChanged)
				return true;

			try
			{
				if (!await RaiseSavingAsync(toServer, token).ConfigureAwait(false))
					return false;

				var data = OnSaving(false, applyChanges, toServer, _baseObject.ObjectInfo.Partial);

				bool isAdded = BaseObject.IsAdded;

				if (isAdded)
				{
					if (data != null && CanHaveStructureTypeId())
						data.StructureTypeId = Reference.ConfigurationSettings.ActiveStructure?.Id ?? 0;
				}

				if (IsMaster)
				{
					if (toServer)
					{
						if (data == null)
							throw new InvalidOperationException();

						var handler = Reference.CanRetryRequestOnDeadlock ? new RequestHandler(3, 50) : null;

						// The design context id becomes 0 when no context is active.
						if (Reference.ParameterGroup.SupportsDesignContexts)
						{
							data.DesignContextId = Reference.ConfigurationSettings.ActiveDesignContext?.Id ?? 0;
						}

						if (_baseObject.IsAdded)
							data = await Reference.Connection.Server.CreateReferenceDataAsync(data, new ModelCallContext(token, handler))
								.ConfigureAwait(false);
						else
						{
							var onlineOnly = applyChanges == false && Reference.ParameterGroup.SupportsDesktop == false;
							data = await Reference.Connection.Server.UpdateReferenceDataAsync(Reference.Id, data,
								null, onlineOnly,
								new ModelCallContext(token, handler, (type, e) => { if (type == FaultType.ObjectNotUnique) throw new ObjectNotUniqueException(Reference.Connection, e); }))
								.ConfigureAwait(false);
						}
					}

					OnSave(data, toServer, _baseObject.ObjectInfo.Partial);
				}
				else
				{
					var loader = (ObjectListLoader)_baseObject.Parent.Children._loader;
					if (IsAdded)
					{
						_baseObject.IsAdded = false;
						_baseObject.IsModified = true;

						if (!_editData.IsCopiedWithMaster)
							loader.AddObject(this);
					}

					if (ChangingObject != this)
					{
						ChangingObject.Class = Class;
						CopyTo(ChangingObject);
					}

					if (loader.State != LoadState.NotLoaded)
						loader.Sort(Reference.LoadSettings);

					RaiseSaved(isAdded);
				}
			}
			finally
			{
				PreventChange = false;
			}

			return true;
		}

		/// <summary>
		/// Both the group's support and the configuration switch must be on.
		/// </summary>
		private bool CanHaveStructureTypeId()
		{
			return Reference.ParameterGroup.SupportsStructureTypes && Reference.ConfigurationSettings.ApplyStructureType;
		}

		/// <summary>
		/// Calls the virtual OnSave hook first, then raises the ReferenceObjectSaved macro event
		/// with an IsAdded value; partial objects and groups without event handlers get only the
		/// hook.
		/// </summary>
		private void RaiseSaved(bool isAdded)
		{
			OnSave(isAdded);

			if (Reference.ParameterGroup.EventHandlers != null && !_baseObject.ObjectInfo.Partial)
			{
				var context = new MacroContext(this);
				context["IsAdded"] = isAdded;
				Reference.ParameterGroup.EventHandlers.RaiseEvent(ParameterGroupEvent.ReferenceObjectSaved, context, Reference);
			}
		}

		/// <summary>
		/// The virtual hook can veto the save. The ReferenceObjectSaving macro and the
		/// changed-links event run only for non-partial objects saved to the server, and each
		/// changed link prepares its server data first.
		/// </summary>
		internal bool RaiseSaving(bool toServer)
		{
			if (!OnSaving())
				return false;

			if (Reference.ParameterGroup.EventHandlers != null && !_baseObject.ObjectInfo.Partial && toServer)
			{
				Reference.ParameterGroup.EventHandlers.RaiseEvent(ParameterGroupEvent.ReferenceObjectSaving, new MacroContext(this), Reference);
				if (_editData.Links != null)
					RaiseChangedLinksEvent(_editData.Links, hl => hl.PrepareServerData(true), false);
			}

			return true;
		}

		/// <summary>
		/// Same sequence as RaiseSaving, with the asynchronous veto hook.
		/// </summary>
		internal async ValueTask<bool> RaiseSavingAsync(bool toServer, CancellationToken token)
		{
			if (!await OnSavingAsync(token).ConfigureAwait(false))
				return false;

			if (Reference.ParameterGroup.EventHandlers != null && !_baseObject.ObjectInfo.Partial && toServer)
			{
				Reference.ParameterGroup.EventHandlers.RaiseEvent(ParameterGroupEvent.ReferenceObjectSaving, new MacroContext(this), Reference);
				if (_editData.Links != null)
					RaiseChangedLinksEvent(_editData.Links, hl => hl.PrepareServerData(true), false);
			}

			return true;
		}

		/// <summary>
		/// Вызывает ValidateSave и создаёт транспортный объект данных.
		/// </summary>
		/// <param name="forceCheckUnique">Нужно ли проверять уникальность объекта</param>
		internal SelroLia.DOCs.Data.ReferenceDataObject? OnSaving(bool forceCheckUnique, bool applyChanges, bool toServer, bool wasPartial, List<ReferenceObject>? checkUniqueList = null)
		{
			// Validates the object, checks the license, locks it with PreventChange and, only for
			// a master saved to the server, builds the transport object. When OnBeforeObjectAdded
			// refuses, it returns null with PreventChange still set, so callers must reset it.
			ReferenceDataObject data = null;

			// The one-to-many edit check runs only for a standalone server save: not applying
			// changes and not part of a save set.
			if (!applyChanges && toServer && SaveSet == null)
			{
				if (_links?.IsOneToManyLoaded == true)
					CheckOneToManyTablesOnOnSaving();
			}

			// Parent-existence checking is turned off when the save set is a
			// ReferenceObjectCopySet.
			ValidateSave(forceCheckUnique, checkUniqueList, !(SaveSet is ReferenceObjectCopySet));
			Reference.CheckLicense(Class, true);

			// Объект начал сохраняться. Сохранение запрещено до тех пор, пока объект не загружен с сервера

			PreventChange = true;

			// Подготавливаем объекта к сохранению (клонирование объекта не допускается)
			if (IsMaster && toServer)
			{
				// Передаем в базу ключи дополнительных связей
				data = _baseObject.ToReferenceDataObject();

				// The master link is written into the data only for a new or previously partial,
				// non-partial slave in a real link group that is neither a search query nor an
				// any-reference link.
				if (AttachToMasterObject && Reference.IsSlave && Reference.LinkInfo.LinkGroup.IsLinkGroup && !Reference.LinkInfo.LinkGroup.IsSearchQueryLink && !Reference.LinkInfo.IsAnyReference && !_baseObject.ObjectInfo.Partial &&
					(IsAdded || wasPartial))
				{
					// When master and slave groups are the same and the link is not swapped, the
					// master id is sent negated (a master with Id 42 goes as -42); otherwise it
					// goes as is.
					var lg = Reference.LinkInfo.LinkGroup;

					// Удалить привязываемые группы, т.к. ManyToOne может привязаться только один раз
					if (lg.LinkType == LinkType.ManyToOne || lg.LinkType == LinkType.OneToMany)
						data.RemoveLinks(lg.Id);

					// Проверяем, что нужные нам проверки выполнены перед добавлением
					if (!Reference.LinkInfo.OnBeforeObjectAdded(this))
						return null;

					// По коду объекта определяем, какой документ является мастером. 
					// Если документ мастер, указываем id документа в связи
					if (lg.MasterGroup == lg.SlaveGroup && Reference.LinkInfo.Swapped == false)
						data.AddLink(lg.Id, -Master.Id, true);
					else
						data.AddLink(lg.Id, Master.Id, true);
				}
			}

			return data;
		}

		/// <summary>
		/// Throws if any loaded row of any one-to-many table is still open for editing; rows that
		/// are not loaded are not inspected.
		/// </summary>
		private void CheckOneToManyTablesOnOnSaving()
		{
			foreach (var oneToManyRelation in Links.ToMany.OfType<OneToManyTable>())
			{
				var ocol = oneToManyRelation.Objects;

				for (var i = 0; i < ocol.CountLoaded; ++i)
					if (ocol[i].EditableObject != null)
						throw new InvalidOperationException(string.Format(Strings.Messages.CanNotSaveObjectWhenListObjectIsInEditModeError, this, ocol[i], oneToManyRelation));
			}
		}

		/// <summary>
		/// Замена родительского объекта родительским новым объектом
		/// </summary>
		internal void ReplaceParent(ReferenceObject newParent)
		{
			// Убираем дочерний объект из родителя, если родитель загружен
			if (_baseObject.Parent._children != null)
				_baseObject.Parent.Children._loader.RemoveObject(this);

			// Добавляем дочерний объект в новый родительский объект, если он загружен
			if (newParent._children != null)
				newParent.Children._loader.AddObject(this);

			// Заменяем родительский объект
			_baseObject.Parent = newParent;
			// ParentId is updated too, so the object info agrees with the in-memory parent; only
			// child lists that already exist are adjusted.
			_baseObject.ObjectInfo.ParentId = newParent.Id;
		}

		/// <summary>
		/// Only records the pending parent; the move itself happens in OnSave through
		/// ReplaceParent.
		/// </summary>
		internal void SetParentCore(ReferenceObject newParent)
		{
			_editData.NewParent = newParent;
		}

		/// <summary>
		/// Applies the outcome of a save: moves the object to a pending parent, refreshes it from
		/// server data, caches it and records undo actions. It then resets state, updates parent
		/// lists and hierarchy links, and attaches a slave to its master. isAdded is read first
		/// because the state is reset further down.
		/// </summary>
		internal void OnSave(ReferenceDataObject data, bool toServer, bool wasPartial)
		{
			bool isAdded = _baseObject.IsAdded;

			// Перемещение из одной группы в другую
			if (_editData != null && _editData.NewParent != null)
			{
				// No undo action is recorded while the undo manager is itself saving.
				if (HasUndoManager && !UndoManager.Saving)
					AddUndoAction(new ChangeParentUndoAction(ChangingObject, _editData.NewParent));

				ChangingObject.ReplaceParent(_editData.NewParent);
			}

			// Обновляемся согласно данным, полученным с сервера
			if (data != null)
			{
				// The client view is reset when the server reply carries no positive view id.
				_baseObject.Update(data, false);
				if (_baseObject.ObjectInfo.ClientViewId <= 0)
					ResetClientView();

				Links.UpdateModified(data);
			}

			// Если изначально был объект был новый, то кладем его в кэш

			// Проверка на наличие ключа объекта нужна для того, 
			// чтобы не положить объект в кеш, если объект пытаются создать, а создание не завершилось. 
			// Причина: в конструкторе ReferenceDataObject полю Key присваивается 
			// значение Database.NewKeyOf<ReferenceDataObject>(), что означает, что объект еще не создан на сервере (id = 0 )
			// Объект помещался в кэш независимо от того, что объект ещё не создался на сервере == сервер вернул ошибку при создании
			// объекта == объект не создался == его не нужно было помещать в кэш

			if (isAdded && data != null && data.Key.Id > 0)
				Reference.Cache.Add(this);

			// IsAdded still reflects the pre-save state here, so only existing objects get undo
			// actions: one per to-many link with added or deleted ids, and one per any-reference
			// link.
			if (UndoManager != null && !UndoManager.Saving && !IsAdded)
			{
				foreach (var link in this.Links.ToMany.OfType<OneToManyLink>().Where(link => link.GetAddedObjectsIds().Count > 0 || link.GetDeletedObjectsIds().Count > 0))
					AddUndoAction(new ToManyLinkUndoAction(this, link));

				foreach (var link in this.Links.AnyReference)
					AddUndoAction(new AnyReferenceLinkUndoAction(this, link));
			}

			// Both flags are taken before the state reset; either of them suppresses the master
			// attachment at the end.
			bool objectAdded = Reference.IsSlave && Reference.LinkInfo.IsObjectAdded(this);
			bool addedOnMaster = Reference.IsSlave && SaveSet != null && SaveSet.Contains(Reference.LinkInfo.MasterObject);
			
			// Действия над объектом
			if (_baseObject.RevisionInfo?.IsModifiedLogicalObjectGuid == true)
			{
				UpdateLastRevisionNamesOnCreateRevision();
			}

			// Нужно сбросить статус элемента после загрузки с сервера
			if (toServer)
				_baseObject.ResetState();
			else
				_baseObject.IsAdded = false;

			// Values are copied back only when the class matches or the runtime types agree.
			if (ChangingObject != null && ChangingObject != this)
			{
				// При создании ссылки мы меняем у нового объекта тип (т.к. нет информации о типе исходного объекта ссылки)
				if (ChangingObject.Class == Class || ChangingObject.GetType() == GetType())
				{
					ChangingObject.Class = Class;
					CopyTo(ChangingObject);
				}
			}

			// Помещаем новый элемент в объект родителя
			if (isAdded)
			{
				// Обновляем у прямых потомков идентификатор родителя (только для компонент)
				if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
				{
					// Only loaded children that are still new get this object's Id as their
					// ParentId.
					if (_children != null && _children.State != LoadState.NotLoaded)
						foreach (var item in _children)
							if (item._baseObject.IsAdded)
								item._baseObject.ObjectInfo.ParentId = Id;
				}

				// A new non-slave object joins its parent's list; in a complex hierarchy only when
				// the edit data carries no hierarchy links.
				if (!Reference.IsSlave && (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex || _editData != null && (_editData.Links == null || _editData.Links.Count == 0)))
					_baseObject.Parent.Children._loader.AddObject(this);
			}
			else if (wasPartial && !Reference.IsSlave)
			{
				// A previously partial object is removed from its parent's list when that list is
				// not fully loaded.
				if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex || _editData != null && (_editData.Links == null || _editData.Links.Count == 0))
				{
					if (_baseObject.Parent.Children.State != LoadState.Loaded)
						_baseObject.Parent.Children._loader.RemoveObject(this);
				}
			}

			// Обновляем связи иерархии - помечаем их не измененными и сбрасываем NotLoaded - если объекты все-таки загружены
			if (_editData != null && _editData.Links != null)
			{
				// Links are matched to server data by Guid, since the object's key may have
				// changed.
				foreach (ComplexHierarchyLink link in _editData.Links)
				{
					var linkData = data == null || data.ComplexHierarchyLinks == null ? null : data.ComplexHierarchyLinks.Find(li => li.Guid == link.Guid);
					if (linkData != null)
						link.Update(linkData); // Если в объекте сменился PrimaryKey, то нужно работать со связями через их Guid. Смотри информацию в методе SetObject 
					// For partial objects only ids are refreshed. On a server save, deleted links
					// leave the cache; new links with a non-empty Guid join it, but only for new
					// or previously partial objects, and every surviving link is reset.
					if (_baseObject.ObjectInfo.Partial)
						link.UpdateIds();
					else if (toServer)
					{
						link.SaveWith = null;

						if (link.IsDeleted)
							Reference.Cache.Remove(link);
						else
						{
							if (isAdded || wasPartial)
							{
								if (link.Guid != Guid.Empty)
									Reference.Cache.Add(link);
								link.UpdateIds();
							}
							link.Reset(false);
						}
					}
				}
			}

			// Among the returned links, the main link whose ObjectId equals the saved key is
			// marked primary, provided it is found in the cache.
			if (data?.ComplexHierarchyLinks != null && data.ComplexHierarchyLinks.Count > 0 && (isAdded || wasPartial))
			{
				HierarchyLinkData? mainLinkD = data.ComplexHierarchyLinks.FirstOrDefault
					(link => (link.IsMain && link.ObjectId == data.Key.Id));
				ComplexHierarchyLink? mainLink;
				if (mainLinkD != null && Reference.Cache.TryGetHierarchyLink(mainLinkD.Guid, out mainLink))
					mainLink.IsPrimary = true;
			}

			// Attaches a newly saved slave to its master, unless the link already knows the object
			// or the master is in the same save set.
			if (!objectAdded && !addedOnMaster &&
				Reference.IsSlave && Reference.LinkInfo.LinkGroup.IsLinkGroup && !Reference.LinkInfo.IsAnyReference && !_baseObject.ObjectInfo.Partial && (isAdded || wasPartial))
			{
				if (AttachToMasterObject)
				{
					// With AttachToMasterObject the link id was already sent in OnSaving, so only
					// the link is notified: for one-to-one or one-to-many links, or when the
					// reference's objects are loaded.
					if (Reference.LinkInfo.IsOneToOne || Reference.LinkInfo.IsOneToMany || Reference.Objects.State != LoadState.NotLoaded)
					{
						Reference.LinkInfo.OnObjectAdded(this);
					}
				}
				else
				{
					// Otherwise the object's own links are checked for an existing link to the
					// master.
					bool isExists = false;

					switch (Reference.LinkInfo.LinkGroup.LinkType)
					{
						case LinkType.OneToMany:
						case LinkType.OneToOne:
							// Если объект привязан
							var toOneLink = Links.ToOne.FirstOrDefault(link => link.LinkGroup == Reference.LinkInfo.LinkGroup);
							isExists = toOneLink != null && toOneLink.LinkedObject == MasterObject;
							break;

						case LinkType.ManyToMany:
						case LinkType.ManyToOne:
							isExists = Links.ToMany.FirstOrDefault(link => link.LinkGroup == Reference.LinkInfo.LinkGroup)?.Objects.Contains(MasterObject) == true;
							break;

						// Search-query links always count as existing.
						case LinkType.SearchQuery:
							isExists = true;
							break;

						default:
							break;
					}

					// A one-to-one link is touched only while it has no linked object. The link is
					// notified when the object already links the master; otherwise it is set on an
					// editing, unlocked master object or on an editing master hierarchy link.
					if (Reference.LinkInfo.IsOneToOne)
					{
						if (((OneToOneLink)Reference.LinkInfo).LinkedObject == null)
						{
							if (isExists)
							{
								Reference.LinkInfo.OnObjectAdded(this);
							}
							else
							{
								if (MasterObject != null && MasterObject.Changing && !MasterObject.PreventChange)
									MasterObject.SetLinkedObject(Reference.LinkInfo.LinkGroup, this);
								else if (MasterHierarchyLink != null && MasterHierarchyLink.Changing)
									MasterHierarchyLink.SetLinkedObject(Reference.LinkInfo.LinkGroup, this);
							}
						}
					}
					else if (isExists)
					{
						// Same rule for the other link types, except the object is added to the
						// master's links instead of set.
						Reference.LinkInfo.OnObjectAdded(this);
					}
					else
					{
						if (MasterObject != null && MasterObject.Changing && !MasterObject.PreventChange)
							MasterObject.AddLinkedObject(Reference.LinkInfo.LinkGroup, this);
						else if (MasterHierarchyLink != null && MasterHierarchyLink.Changing)
							MasterHierarchyLink.AddLinkedObject(Reference.LinkInfo.LinkGroup, this);
					}
				}
			}

			// Only server saves raise Saved here; the slave path of Save raises it on its own.
			if (toServer)
				RaiseSaved(isAdded || wasPartial);
		}

		/// <summary>
		/// Deleted objects skip every check, including ValidateSaving. Passing a checkUniqueList
		/// defers uniqueness: the object is appended to the list instead of being checked now.
		/// </summary>
		protected void ValidateSave(bool forceCheckUnique, List<ReferenceObject>? checkUniqueList = null, bool checkExistenceOfParentObject = true)
		{
			// Проверить может ли удаленный объект сохранить изменения
			if (_baseObject.IsDeleted)
				return;

			// Валидация динамических атрибутов
			UpdateDynamicParameters();

			if (Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
			{
				// A pending new parent takes precedence over the current one.
				var parent = NewParent ?? Parent;
				if (parent != null && !parent.IsRoot)
				{
					// Родительский объект может не присутсвовать в данный момент в SaveSet, 
					// но при сохранении все равно будет сохранен 
					if (SaveSet?.Contains(parent) != true)
					{
						// A parent outside the save set must not be new, and an existing parent
						// must still exist unless the caller disabled that check.
						if (parent.IsNew)
							throw new InvalidOperationException(string.Format(Strings.Messages.CreateObjectWithAddedParentError, parent));
						else
						if (checkExistenceOfParentObject && !parent._baseObject.CheckExistence(Reference.CheckHierarchyWhenChanging))
							throw new InvalidOperationException(string.Format(Strings.Messages.CreateObjectWithDeletedParentError, parent));
					}
				}
			}

			// Partial objects skip the required-value, required-link and uniqueness checks; only
			// the parent checks and ValidateSaving apply to them.
			if (!_baseObject.ObjectInfo.Partial) 
			{ 
				// Валдиация обязательных атрибутов
				ValidateRequiredParameters(_baseObject.GroupManager);

				// Валидация обязательных связей
				ValidateRequiredLinks(); 

				// Валидация уникальности
				if (checkUniqueList != null)
					checkUniqueList.Add(this);
				else
					_baseObject.CheckUnique(true, forceCheckUnique);
			}

			// Переопределение - метод переопределяется для доп. проверок атрибутов класса и т.д. 
			// Кроме того, переопределение метода позволяет их более гибко настраивать в зависимости от ситуации 	                    
			// т.к. используется дополнительная информация					
			ValidateSaving();
		}

		/// <summary>
		/// Runs after all built-in checks; an override aborts the save by throwing.
		/// </summary>
		protected virtual void ValidateSaving()
		{
		}

	#endregion

		#region Events

		#region Saving

		/// <summary>
		/// Returning false makes RaiseSaving return false, so the save ends with a false result
		/// before any data is built.
		/// </summary>
		protected virtual bool OnSaving()
		{
			return true;
		}

		/// <summary>
		/// Called from RaiseSaved before the macro event is raised.
		/// </summary>
		protected virtual void OnSave(bool isAdded)
		{
		}

		#endregion

		#region Deleting

		protected virtual bool OnDeleting()
		{
			return true;
		}

		protected virtual void OnDelete()
		{
		}

		#endregion

		#region BeginChanges

		protected virtual bool OnBeginingChanges()
		{
			return true;
		}

		protected virtual void OnBeginChanges(bool isAdded)
		{ }

		#endregion

		#region CancellChanges

		protected virtual void OnCancelChanges(bool isAdded, ReferenceObject prototype)
		{ }

		#endregion

		#endregion

		#endregion

		#region Public Members

		#region Состояние объекта

		public sealed override bool IsCheckedOut
		{
			get
			{
				// The object counts as checked out whenever any client view id is set.
				return _baseObject.ObjectInfo.ClientViewId != 0;
			}
		}

		public sealed override bool IsCheckedOutByCurrentUser
		{
			get
			{
				// Compares the object's client view with the current connection's client view.
				return _baseObject.ObjectInfo.ClientViewId == Reference.Connection.ClientView.Id;
			}
		}

		public sealed override bool CanCheckOut
		{
			get
			{
				// Requires desktop support, a normally active group, no existing check-out, the
				// actual version, a license for the class and edit access in the current structure
				// type.
				return (Reference.ParameterGroup.SupportsDesktop) && (Reference.ParameterGroup.ActivityStatus == GroupActivityStatus.Normal) && (!IsCheckedOut) && (_baseObject.ObjectInfo.IsActualVersion) &&
					   Reference.CheckLicense(Class, false) && Reference.UserHasAccessToEditObjectsInCurrentStructureType(false);
			}
		}

		public sealed override bool CanCheckIn
		{
			get
			{
				bool result = !IsAdded && (Reference.ParameterGroup.SupportsDesktop) && (Reference.ParameterGroup.ActivityStatus == GroupActivityStatus.Normal);

				if (result)
				{
					// Objects with a MasterServerId of 0 pass this step; all others must be
					// checked out for edit or for add.
					result = _baseObject.ObjectInfo.MasterServerId == 0 || LockState == ReferenceObjectLockState.CheckedOutForEdit || LockState == ReferenceObjectLockState.CheckedOutForAdd;
				}

				if (result)
				{
					// Non-partial objects must be checked out by the current user; partial objects
					// need an administrator connection. Only then is edit access checked.
					if (!this.IsPartial && this.IsCheckedOutByCurrentUser || (this.IsPartial && Reference.Connection.IsAdministrator))
					{
						return Reference.UserHasAccessToEditObjectsInCurrentStructureType(false);
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Можно ли отменить вывод (отменив ВСЕ изменения) для объекта в область проводника.
		/// </summary>
		public sealed override bool CanUndoCheckOut
		{
			get
			{
				if (!IsAdded && IsCheckedOut && Reference.ParameterGroup.SupportsDesktop)
				{
					// Administrators, the check-out's own client view and any view of the same
					// user may undo the check-out.
					if (Reference.Connection.IsAdministrator || 
						IsCheckedOutByCurrentUser || 
						SystemFields.ClientView?.UserId == Reference.Connection.ClientView.UserId)
					{
						if (Reference.ParameterGroup.ActivityStatus == GroupActivityStatus.Normal)
						{
							if (!this.IsPartial || (this.IsPartial && Reference.Connection.IsAdministrator))
							{
								return Reference.UserHasAccessToEditObjectsInCurrentStructureType(false);
							}
						}
					}
				}
				
				return false;
			}
		}

		public bool IsInRecycleBin
		{
			get
			{
				// Desktop groups count only objects that are not checked out; the object must be
				// marked deleted on the server but not deleted locally.
				return (!Reference.ParameterGroup.SupportsDesktop || !IsCheckedOut) && (!IsDeleted && _baseObject.ObjectInfo.Deleted);
			}
		}

		public sealed override ReferenceObjectLockState LockState
		{
			get
			{
				// Order matters: not checked out, then another user's lock, then a non-desktop
				// group's lock, then deletion. Only after these does the version decide; for
				// example, Version 1 gives CheckedOutForAdd and Version 2 gives CheckedOutForEdit.
				if (!IsCheckedOut)
				{
					return ReferenceObjectLockState.None;
				}

				if (!IsCheckedOutByCurrentUser)
				{
					return ReferenceObjectLockState.LockedByOtherUser;
				}

				if (!Reference.ParameterGroup.SupportsDesktop)
				{
					return ReferenceObjectLockState.LockedByCurrentUser;
				}

				if (_baseObject.ObjectInfo.Deleted)
				{
					return ReferenceObjectLockState.CheckedOutForDelete;
				}

				if (_baseObject.ObjectInfo.Version < 2)
				{
					return ReferenceObjectLockState.CheckedOutForAdd;
				}

				return ReferenceObjectLockState.CheckedOutForEdit;
			}
		}

			#endregion

			#endregion
		}
}
