using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;
using Parameter = SelroLia.DOCs.Model.Parameters.Parameter;
using ParameterGroup = SelroLia.DOCs.Model.Structure.ParameterGroup;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Связь сложной иерархии: подключение объекта справочника (дочернего) к другому объекту того же
	/// справочника (родительскому). Связь имеет свои параметры (параметры группы иерархии справочника),
	/// редактируется, сохраняется и удаляется как объект рабочего стола.
	/// </summary>
	public class ComplexHierarchyLink : DesktopObject
	{
		private readonly Reference _reference;

		private ComplexHierarchyLinkParameters _parameters;
		private ComplexHierarchyLinkSystemFields _systemFields;

		private int _id;
		private Guid _guid;
		private int _parentObjectId;
		private int _childObjectId;
		private ReferenceObject _parentObject;
		private ReferenceObject _childObject;

		private bool _isAdded;
		private bool _isDeleted;
		private bool _changing;
		private LinkState _savedState;

		/// <summary>
		/// Создаёт связь справочника; связь получает объекты вызовом <see cref="Initialize"/> или
		/// данные с сервера вызовом Update.
		/// </summary>
		protected internal ComplexHierarchyLink(Reference reference)
		{
			_reference = reference ?? throw new ArgumentNullException(nameof(reference));
		}

		#region Свойства

		/// <summary>
		/// Справочник, которому принадлежит связь.
		/// </summary>
		public override Reference Reference => _reference;

		internal override ParameterGroup MainGroup => _reference.ParameterGroup.HierarchyGroup;

		/// <summary>
		/// Системный номер связи (0, пока связь не сохранена).
		/// </summary>
		public override int Id => _id;

		/// <summary>
		/// Глобальный идентификатор связи.
		/// </summary>
		public override Guid Guid => _guid;

		/// <summary>
		/// Родительский объект связи.
		/// </summary>
		public ReferenceObject ParentObject
		{
			get => _parentObject;
			internal set
			{
				_parentObject = value;
				if (value != null)
					_parentObjectId = value.Id;
			}
		}

		/// <summary>
		/// Дочерний (подключённый) объект связи.
		/// </summary>
		public ReferenceObject ChildObject
		{
			get => _childObject;
			internal set
			{
				_childObject = value;
				if (value != null)
					_childObjectId = value.Id;
			}
		}

		/// <summary>
		/// Номер родительского объекта.
		/// </summary>
		public int ParentObjectId => _parentObject?.Id ?? _parentObjectId;

		/// <summary>
		/// Номер дочернего объекта.
		/// </summary>
		public int ChildObjectId => _childObject?.Id ?? _childObjectId;

		/// <summary>
		/// Является ли связь основной связью дочернего объекта (определяет его основного родителя).
		/// </summary>
		public bool IsPrimary { get; internal set; }

		/// <summary>
		/// Параметры связи.
		/// </summary>
		public override ParameterCollection ParameterValues => _parameters ??= CreateParamters();

		/// <summary>
		/// Системные поля связи.
		/// </summary>
		public ComplexHierarchyLinkSystemFields SystemFields => _systemFields ??= new ComplexHierarchyLinkSystemFields(this);

		public int AuthorId { get; internal set; }

		public DateTime CreationDate { get; internal set; }

		public int EditorId { get; internal set; }

		public DateTime EditDate { get; internal set; }

		internal int OnBehalfOf { get; set; }

		internal int CredentialId { get; set; }

		/// <summary>
		/// Начало периода действия связи (справочники с датами активности).
		/// </summary>
		public DateTime? StartDate { get; internal set; }

		/// <summary>
		/// Окончание периода действия связи.
		/// </summary>
		public DateTime? EndDate { get; internal set; }

		/// <summary>
		/// Номер типа структуры связи (справочники с типами структур).
		/// </summary>
		public int StructureTypeId { get; internal set; }

		/// <summary>
		/// Номер контекста проектирования, в котором сделана связь (0 – вне контекста).
		/// </summary>
		public int DesignContextId { get; internal set; }

		/// <summary>
		/// Номер связи, которую эта связь замещает в контексте проектирования.
		/// </summary>
		public int OriginalId { get; internal set; }

		/// <summary>
		/// Удалена ли связь в контексте проектирования.
		/// </summary>
		public bool DeletedInDesignContext { get; internal set; }

		/// <summary>
		/// Состояние связи относительно замещаемой.
		/// </summary>
		public ConflictWithOriginal ConflictWithOriginal { get; internal set; }

		/// <summary>
		/// Подбирать ли ревизию подключённого объекта автоматически.
		/// </summary>
		public bool AutoSelectRevision { get; internal set; }

		/// <summary>
		/// Глобальный идентификатор логического объекта (объекта со всеми его ревизиями), к которому
		/// ведёт связь.
		/// </summary>
		public Guid LogicalObjectGuid { get; internal set; }

		internal int ClientViewId { get; set; }

		internal int Version { get; set; }

		internal int ProductStructure { get; set; }

		internal int InsertedProductStructure { get; set; }

		internal int? OriginalLinkId { get; set; }

		/// <summary>
		/// Находится ли связь в корзине.
		/// </summary>
		public bool IsInRecycleBin { get; internal set; }

		/// <summary>
		/// Объект, вместе с которым сохраняется связь (редактируемый родительский или дочерний
		/// объект); null – связь сохраняется сама.
		/// </summary>
		internal ReferenceObject SaveWith { get; set; }

		/// <summary>
		/// The link a new link was copied from.
		/// </summary>
		internal ComplexHierarchyLink Prototype { get; set; }

		/// <summary>
		/// Набор сохранения связей экземпляров объектов, в котором участвует связь.
		/// </summary>
		internal ComplexHierarchyLinkSaveSet SaveSet { get; set; }

		/// <summary>
		/// Данные связи, подготовленные для сохранения на сервере (null вне сохранения).
		/// </summary>
		internal HierarchyLinkData ServerData { get; private set; }

		public sealed override bool IsAdded
		{
			get => _isAdded;
			internal set => _isAdded = value;
		}

		public override bool IsNew => _isAdded;

		public sealed override bool IsDeleted
		{
			get => _isDeleted;
			internal set => _isDeleted = value;
		}

		public override bool Changing => _changing;

		public override bool IsModified => base.IsModified || (_systemFields?.IsModified ?? false);

		public override bool CanEdit => !_isDeleted && (_parentObject?.CanEdit ?? _childObject?.CanEdit ?? false);

		public override bool CanDelete => !_isDeleted && (_parentObject?.CanEdit ?? _childObject?.CanEdit ?? false);

		public override bool IsCheckedOut => _parentObject?.IsCheckedOut ?? false;

		public override bool IsCheckedOutByCurrentUser => _parentObject?.IsCheckedOutByCurrentUser ?? false;

		public override bool CanCheckOut => false;

		public override bool CanCheckIn => false;

		public override bool CanUndoCheckOut => false;

		public override ReferenceObjectLockState LockState => _parentObject?.LockState ?? ReferenceObjectLockState.None;

		#endregion

		#region Создание

		/// <summary>
		/// Задаёт объекты новой связи.
		/// </summary>
		internal void Initialize(ReferenceObject parentObject, ReferenceObject childObject)
		{
			_guid = Guid.NewGuid();
			_isAdded = true;
			ParentObject = parentObject;
			ChildObject = childObject;
			AuthorId = EditorId = _reference.Connection.ClientView.UserId;
			CreationDate = EditDate = DateTime.Now;
			ClientViewId = _reference.Connection.ClientView.Id;
			ParameterValues.Initialize();
			_changing = true;
			_savedState = null;
		}

		/// <summary>
		/// Создаёт экземпляр связи того же справочника, что и эта связь.
		/// </summary>
		internal ComplexHierarchyLink CreateInstance() => _reference.CreateInstanceOfComplexHierarchyLink();

		/// <summary>
		/// При переопределении в производном классе создаёт коллекцию параметров связи.
		/// </summary>
		protected virtual ComplexHierarchyLinkParameters CreateParamters() => new ComplexHierarchyLinkParameters(this);

		#endregion

		#region Данные сервера

		/// <summary>
		/// Обновляет связь по строке таблицы, полученной с сервера.
		/// </summary>
		internal void Update(ObjectsMapping table, int row, HierarchyReadAction readAction)
		{
			_id = table.GetHierarchyLinkId(row);
			_guid = table.GetGuid(row);
			_parentObjectId = table.GetParentId(row);
			_childObjectId = table.GetObjectId(row);
			readAction?.Update(this, table, row);
			OnUpdateHierarchyLink(table, row);
		}

		/// <summary>
		/// Обновляет связь по данным, возвращённым сервером.
		/// </summary>
		internal void Update(HierarchyLinkData data)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));

			_id = data.Id;
			_guid = data.Guid;
			_parentObjectId = data.ParentId;
			_childObjectId = data.ObjectId;
			IsPrimary = data.IsMain;
			IsInRecycleBin = data.Deleted;
			ClientViewId = data.ClientViewId;
			Version = data.Version;
			ProductStructure = data.ProductStructure;
			InsertedProductStructure = data.InsertedProductStructure;
			OriginalLinkId = data.OriginalLinkId;
			AuthorId = data.AuthorId;
			CreationDate = data.CreationDate;
			EditorId = data.EditorId;
			EditDate = data.EditDate;
			OnBehalfOf = data.OnBehalfOf;
			CredentialId = data.CredentialId;
			StartDate = data.StartDate;
			EndDate = data.EndDate;
			DesignContextId = data.DesignContextId;
			OriginalId = data.SubstitutedLinkId;
			DeletedInDesignContext = data.DeletedInDesignContext;
			ConflictWithOriginal = (ConflictWithOriginal)data.ConflictWithSubstitutedLink;
			AutoSelectRevision = data.AutoSelectRevision;
			LogicalObjectGuid = data.LogicalObjectGuid;
			StructureTypeId = data.StructureTypeId;

			if (_parentObject != null && _parentObject.Id != _parentObjectId && _parentObjectId != 0)
				_parentObject = null;
			if (_childObject != null && _childObject.Id != _childObjectId && _childObjectId != 0)
				_childObject = null;

			if (data.Parameters != null && (!_changing || !IsModified))
				ParameterValues.UpdateParameters(data.Parameters);

			OnUpdateHierarchyLink(data);
		}

		/// <summary>
		/// Вызывается после обновления связи по строке таблицы сервера.
		/// </summary>
		internal virtual void OnUpdateHierarchyLink(ObjectsMapping table, int row)
		{
		}

		/// <summary>
		/// Вызывается после обновления связи по данным сервера.
		/// </summary>
		internal virtual void OnUpdateHierarchyLink(HierarchyLinkData data)
		{
		}

		/// <summary>
		/// Обновляет номера объектов связи по её объектам (объекты получили номера при сохранении).
		/// </summary>
		internal void UpdateIds()
		{
			if (_parentObject != null)
				_parentObjectId = _parentObject.Id;
			if (_childObject != null)
				_childObjectId = _childObject.Id;
		}

		/// <summary>
		/// Данные связи для сервера: номера, объекты, даты, изменённые параметры.
		/// </summary>
		internal HierarchyLinkData ToServerLink(bool deleted = false)
		{
			var data = new HierarchyLinkData
			{
				Id = _id,
				Guid = _guid,
				ParentId = ParentObjectId,
				ObjectId = ChildObjectId,
				IsMain = IsPrimary,
				Deleted = deleted,
				ClientViewId = ClientViewId != 0 ? ClientViewId : _reference.Connection.ClientView.Id,
				Version = Version,
				ProductStructure = ProductStructure,
				InsertedProductStructure = InsertedProductStructure,
				OriginalLinkId = OriginalLinkId,
				AuthorId = AuthorId,
				CreationDate = CreationDate,
				EditorId = EditorId,
				EditDate = EditDate,
				OnBehalfOf = OnBehalfOf,
				CredentialId = CredentialId,
				StartDate = StartDate,
				EndDate = EndDate,
				DesignContextId = DesignContextId,
				SubstitutedLinkId = OriginalId,
				DeletedInDesignContext = DeletedInDesignContext,
				ConflictWithSubstitutedLink = (int)ConflictWithOriginal,
				AutoSelectRevision = AutoSelectRevision,
				LogicalObjectGuid = LogicalObjectGuid,
				StructureTypeId = StructureTypeId,
				Parameters = new List<Data.Parameter>(),
			};

			if (!deleted && _parameters != null)
				_parameters.FillServerDataObject(data);

			OnSaveLinkData(ref data);
			return data;
		}

		/// <summary>
		/// Вызывается при заполнении данных связи для сервера.
		/// </summary>
		internal virtual void OnSaveLinkData(ref HierarchyLinkData linkInfo)
		{
		}

		/// <summary>
		/// Готовит данные связи для сервера.
		/// </summary>
		internal void PrepareServerData(bool force)
		{
			if (ServerData == null || force)
				ServerData = ToServerLink(_isDeleted);
		}

		internal void ClearServerData()
		{
			ServerData = null;
		}

		#endregion

		#region Редактирование

		public override void BeginChanges()
		{
			if (_changing)
				return;

			if (_isDeleted)
				throw new InvalidOperationException(Strings.Messages.CallBeginChangesToEditObjectMessage);

			_savedState = new LinkState(this);
			_changing = true;
		}

		public override ValueTask BeginChangesAsync(CancellationToken token = default)
		{
			BeginChanges();
			return default;
		}

		public override bool EndChanges()
		{
			if (!_changing)
				return true;

			if (SaveWith != null)
			{
				ValidateChanging();
				return true;
			}

			return ComplexHierarchyLinkSaveSetManager.EndChanges(new[] { this });
		}

		public override async ValueTask<bool> EndChangesAsync(CancellationToken token = default)
		{
			if (!_changing)
				return true;

			if (SaveWith != null)
			{
				ValidateChanging();
				return true;
			}

			return await ComplexHierarchyLinkSaveSetManager.EndChangesAsync(new[] { this }, token).ConfigureAwait(false);
		}

		public override void CancelChanges()
		{
			if (!_changing)
				return;

			if (_isAdded)
			{
				DeleteInternal();
				EndDeleting();
				return;
			}

			CancelChangesCore();
		}

		public override ValueTask CancelChangesAsync(CancellationToken token = default)
		{
			CancelChanges();
			return default;
		}

		/// <summary>
		/// Возвращает связи состояние, которое она имела до начала редактирования.
		/// </summary>
		internal void CancelChangesCore()
		{
			_savedState?.Restore(this);
			_savedState = null;
			_systemFields?.Reset();
			_parameters?.ClearStates();
			ClearServerData();
			_changing = false;
		}

		internal ValueTask CancelChangesCoreAsync(CancellationToken token)
		{
			CancelChangesCore();
			return default;
		}

		internal override void ValidateChanging()
		{
			if (!_changing)
				throw new InvalidOperationException(Strings.Messages.CallBeginChangesToEditObjectMessage);
		}

		/// <summary>
		/// Изменяет связь: начинает её редактирование, если оно не начато, выполняет действие и, если
		/// редактирование начато здесь, завершает его (withoutSaving – без сохранения: связь
		/// сохраняется вместе со своим объектом).
		/// </summary>
		internal void ModifyLink(Action<ComplexHierarchyLink> modify, bool withoutSaving = false)
		{
			if (modify == null)
				throw new ArgumentNullException(nameof(modify));

			bool started = !_changing;
			if (started)
				BeginChanges();

			try
			{
				modify(this);
			}
			catch
			{
				if (started)
					CancelChangesCore();
				throw;
			}

			if (started && !withoutSaving)
				EndChanges();
		}

		/// <summary>
		/// Перед сохранением связи (вне сохранения объекта): проверки дочернего объекта справочника.
		/// </summary>
		internal void OnSaving()
		{
			UpdateIds();
		}

		/// <summary>
		/// Готовит связь к сохранению: проверяет, что её можно сохранить, и заполняет
		/// <see cref="ServerData"/>. source – связь, данные которой будут приняты после сохранения.
		/// </summary>
		internal bool TryPrepareSaveChanges(bool force, out ComplexHierarchyLink source)
		{
			source = this;
			UpdateIds();

			if (!IsChanged && !force)
			{
				EndEditing();
				return false;
			}

			if (!OnValidateEdit(false))
				return false;

			if (ParentObjectId == 0 || ChildObjectId == 0)
				return false;

			EditorId = _reference.Connection.ClientView.UserId;
			EditDate = DateTime.Now;
			PrepareServerData(true);
			return true;
		}

		/// <summary>
		/// Проверка связи перед сохранением.
		/// </summary>
		protected virtual bool OnValidateEdit(bool throwOnError)
		{
			return true;
		}

		/// <summary>
		/// Принимает сохранённое состояние: связь больше не новая и не редактируется.
		/// </summary>
		internal void UpdateModelData(ComplexHierarchyLink source)
		{
			if (source != null && !ReferenceEquals(source, this))
			{
				source._parameters?.CopyTo(ParameterValues);
			}

			_isAdded = false;
			EndEditing();
			ClearServerData();
		}

		private void EndEditing()
		{
			_changing = false;
			_savedState = null;
			_systemFields?.Reset();
			_parameters?.ClearStates();
		}

		/// <summary>
		/// Сбрасывает состояние редактирования связи вместе с редактированием её объекта
		/// (cancel – изменения отменены).
		/// </summary>
		internal void Reset(bool cancel)
		{
			if (cancel)
			{
				if (_isAdded)
				{
					RemoveFromObjectCollections();
					_isDeleted = true;
				}

				CancelChangesCore();
			}
			else
			{
				EndEditing();
			}

			SaveWith = null;
		}

		/// <summary>
		/// Может ли параметр связи принять значение, пришедшее с сервера.
		/// </summary>
		internal virtual bool CanUpdateRelevantParameter(Parameter parameter) => !_changing || !parameter.IsModified;

		/// <summary>
		/// Заменяет дочерний объект связи (объект заменён своей копией при редактировании).
		/// </summary>
		internal void ChangeChildObject(ReferenceObject childObject)
		{
			ChildObject = childObject ?? throw new ArgumentNullException(nameof(childObject));
		}

		#endregion

		#region Удаление

		/// <summary>
		/// Удаляет связь.
		/// </summary>
		public void Delete()
		{
			if (_isDeleted)
				return;

			var owner = _childObject ?? _parentObject;
			if (owner != null)
				owner.DeleteLink(this);
			else
				DeleteInternal();
		}

		/// <summary>
		/// Удаляет связь: новая связь убирается из коллекций объектов сразу, сохранённая удаляется
		/// на сервере (или вместе со своим объектом).
		/// </summary>
		internal bool DeleteInternal()
		{
			if (_isDeleted)
				return true;

			OnDelete();

			if (_isAdded || SaveWith != null)
			{
				_isDeleted = true;
				if (_isAdded)
				{
					RemoveFromObjectCollections();
					_reference.Cache.Remove(this);
				}
				return true;
			}

			ComplexHierarchyLinkDeleteSet.Delete(new[] { this });
			return _isDeleted;
		}

		/// <summary>
		/// Вызывается при удалении связи.
		/// </summary>
		protected virtual void OnDelete()
		{
		}

		/// <summary>
		/// Завершает удаление: связь удалена на сервере и убирается из объектов и кэша справочника.
		/// </summary>
		internal void EndDeleting()
		{
			_isDeleted = true;
			_changing = false;
			RemoveFromObjectCollections();
			_reference.Cache.Remove(this);
		}

		/// <summary>
		/// Восстанавливает удалённую, но не сохранённую связь.
		/// </summary>
		internal void Restore()
		{
			if (!_isDeleted)
				return;

			_isDeleted = false;
			AddToObjectCollections();
		}

		/// <summary>
		/// Добавляет связь в загруженные списки родителей и детей её объектов.
		/// </summary>
		internal void AddToObjectCollections()
		{
			if (_parentObject?.GetChildrenInternal()?._loader is ObjectComplexHierarchyLoader childrenLoader && !childrenLoader.LoadParents)
				childrenLoader.AddLink(this);
			if (_childObject?.GetParentsInternal()?._loader is ObjectComplexHierarchyLoader parentsLoader && parentsLoader.LoadParents)
				parentsLoader.AddLink(this);
		}

		/// <summary>
		/// Убирает связь из загруженных списков родителей и детей её объектов.
		/// </summary>
		internal void RemoveFromObjectCollections()
		{
			if (_parentObject?.GetChildrenInternal()?._loader is ObjectComplexHierarchyLoader childrenLoader)
				childrenLoader.RemoveLink(this);
			if (_childObject?.GetParentsInternal()?._loader is ObjectComplexHierarchyLoader parentsLoader)
				parentsLoader.RemoveLink(this);
		}

		#endregion

		#region Копирование

		/// <summary>
		/// Обновляет связь по другой связи: объекты, даты, тип структуры и, при copyParameters,
		/// параметры.
		/// </summary>
		public virtual void UpdateFromLink(ComplexHierarchyLink sourceHierarchyLink, bool copyParameters, bool copyApplicability = false)
		{
			UpdateFromLink(sourceHierarchyLink, copyParameters, null, copyApplicability);
		}

		/// <summary>
		/// Обновляет связь по другой связи в контексте копирования объектов.
		/// </summary>
		public virtual void UpdateFromLink(ComplexHierarchyLink sourceHierarchyLink, bool copyParameters, CopyReferenceObjectsContext copyContext, bool copyApplicability = false)
		{
			if (sourceHierarchyLink == null)
				throw new ArgumentNullException(nameof(sourceHierarchyLink));

			ValidateChanging();

			StartDate = sourceHierarchyLink.StartDate;
			EndDate = sourceHierarchyLink.EndDate;
			StructureTypeId = sourceHierarchyLink.StructureTypeId;
			AutoSelectRevision = sourceHierarchyLink.AutoSelectRevision;

			if (copyParameters)
			{
				if (copyContext != null)
					ParameterValues.SetValues(sourceHierarchyLink.ParameterValues, copyContext);
				else
					ParameterValues.SetValues(sourceHierarchyLink.ParameterValues);
			}
		}

		/// <summary>
		/// Копия связи в другом справочнике (та же связь, видимая через другой экземпляр
		/// справочника): те же номера и данные, объекты берутся из кэша того справочника.
		/// </summary>
		internal ComplexHierarchyLink CopyTo(Reference reference)
		{
			if (reference == null)
				throw new ArgumentNullException(nameof(reference));

			if (ReferenceEquals(reference, _reference))
				return this;

			if (_guid != Guid.Empty && reference.Cache.TryGetHierarchyLink(_guid, out ComplexHierarchyLink existing))
				return existing;

			var copy = reference.CreateInstanceOfComplexHierarchyLink();
			CopyStateTo(copy);
			copy._parentObject = _parentObjectId != 0 ? reference.Cache.GetObject(_parentObjectId) : null;
			copy._childObject = _childObjectId != 0 ? reference.Cache.GetObject(_childObjectId) : null;
			_parameters?.CopyTo(copy.ParameterValues);

			if (!copy._isAdded)
				reference.Cache.Add(copy);

			return copy;
		}

		/// <summary>
		/// Копия связи в другом справочнике вместе с её объектами (объекты копируются, если их нет в
		/// кэше справочника).
		/// </summary>
		internal ComplexHierarchyLink CopyAllTo(Reference reference)
		{
			var copy = CopyTo(reference);
			if (ReferenceEquals(copy, this))
				return copy;

			copy._parentObject ??= _parentObject?.CopyTo(reference);
			copy._childObject ??= _childObject?.CopyTo(reference);
			return copy;
		}

		/// <summary>
		/// Создаёт новую связь с параметрами этой (новые объекты связи, если заданы, заменяют её
		/// объекты). skipGuids – параметры, которые не копируются.
		/// </summary>
		internal ComplexHierarchyLink CreateCopyInternal(ICollection<Guid> skipGuids = null, bool copyApplicability = false, ReferenceObject newParent = null, ReferenceObject newChild = null)
		{
			var parent = newParent ?? _parentObject;
			var child = newChild ?? _childObject;

			var copy = _reference.GenerateNewComplexHierarchyLink(parent, child);
			copy.StartDate = StartDate;
			copy.EndDate = EndDate;
			copy.StructureTypeId = StructureTypeId;
			copy.AutoSelectRevision = AutoSelectRevision;

			foreach (Parameter parameter in ParameterValues)
			{
				if (parameter.ParameterInfo.IsSystem || parameter.IsReadOnly)
					continue;
				if (skipGuids != null && skipGuids.Contains(parameter.ParameterInfo.Guid))
					continue;

				copy.ParameterValues.TrySetValue(parameter.ParameterInfo.Guid, parameter.Value);
			}

			return copy;
		}

		/// <summary>
		/// Полная копия связи (с параметрами) между новыми объектами.
		/// </summary>
		internal ComplexHierarchyLink CreateFullCopy(ICollection<Guid> copiedGuids, ReferenceObject newParent, ReferenceObject newChild)
		{
			return CreateCopyInternal(null, true, newParent, newChild);
		}

		private void CopyStateTo(ComplexHierarchyLink copy)
		{
			copy._id = _id;
			copy._guid = _guid;
			copy._parentObjectId = ParentObjectId;
			copy._childObjectId = ChildObjectId;
			copy._isAdded = _isAdded;
			copy._isDeleted = _isDeleted;
			copy.IsPrimary = IsPrimary;
			copy.AuthorId = AuthorId;
			copy.CreationDate = CreationDate;
			copy.EditorId = EditorId;
			copy.EditDate = EditDate;
			copy.OnBehalfOf = OnBehalfOf;
			copy.CredentialId = CredentialId;
			copy.StartDate = StartDate;
			copy.EndDate = EndDate;
			copy.StructureTypeId = StructureTypeId;
			copy.DesignContextId = DesignContextId;
			copy.OriginalId = OriginalId;
			copy.DeletedInDesignContext = DeletedInDesignContext;
			copy.ConflictWithOriginal = ConflictWithOriginal;
			copy.AutoSelectRevision = AutoSelectRevision;
			copy.LogicalObjectGuid = LogicalObjectGuid;
			copy.ClientViewId = ClientViewId;
			copy.Version = Version;
			copy.ProductStructure = ProductStructure;
			copy.InsertedProductStructure = InsertedProductStructure;
			copy.OriginalLinkId = OriginalLinkId;
			copy.IsInRecycleBin = IsInRecycleBin;
		}

		#endregion

		#region DesktopObject

		public override ParameterGroup FindRelation(Guid groupGuid) => _childObject?.FindRelation(groupGuid);

		public override bool ContainsRelation(int groupId) => _childObject?.ContainsRelation(groupId) ?? false;

		/// <summary>
		/// Значение по пути: путь вычисляется от дочернего объекта связи с этой связью.
		/// </summary>
		public override ObjectValue GetObjectValue(ReferencePath path, PathCalculationSettings settings, bool throwOnError = false)
		{
			if (_childObject == null)
			{
				if (throwOnError)
					throw new InvalidOperationException(Strings.Messages.CallBeginChangesToEditObjectMessage);

				return ObjectValue.Null;
			}

			return _childObject.GetObjectValue(path, settings, this, throwOnError);
		}

		/// <summary>
		/// Связь видна в настройках конфигурации, если в них виден её дочерний объект.
		/// </summary>
		public override bool BelongsToConfigurationSettings() => _childObject?.BelongsToConfigurationSettings() ?? true;

		#endregion

		/// <summary>
		/// Массив из одной этой связи.
		/// </summary>
		public ComplexHierarchyLink[] AsArray() => new[] { this };

		public override string ToString() => $"{_parentObject?.ToString() ?? ParentObjectId.ToString()} -> {_childObject?.ToString() ?? ChildObjectId.ToString()}";

		/// <summary>
		/// Состояние связи до начала редактирования.
		/// </summary>
		private sealed class LinkState
		{
			private readonly ReferenceObject _parentObject;
			private readonly ReferenceObject _childObject;
			private readonly bool _isPrimary;
			private readonly DateTime? _startDate;
			private readonly DateTime? _endDate;
			private readonly int _structureTypeId;
			private readonly bool _autoSelectRevision;
			private readonly bool _isDeleted;

			public LinkState(ComplexHierarchyLink link)
			{
				_parentObject = link._parentObject;
				_childObject = link._childObject;
				_isPrimary = link.IsPrimary;
				_startDate = link.StartDate;
				_endDate = link.EndDate;
				_structureTypeId = link.StructureTypeId;
				_autoSelectRevision = link.AutoSelectRevision;
				_isDeleted = link._isDeleted;
			}

			public void Restore(ComplexHierarchyLink link)
			{
				link._parentObject = _parentObject;
				link._childObject = _childObject;
				link.IsPrimary = _isPrimary;
				link.StartDate = _startDate;
				link.EndDate = _endDate;
				link.StructureTypeId = _structureTypeId;
				link.AutoSelectRevision = _autoSelectRevision;
				link._isDeleted = _isDeleted;
			}
		}
	}
}
