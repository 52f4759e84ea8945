using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Client;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.History;
using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.References.Objects;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Revisions;
using SelroLia.DOCs.Model.Server;
using SelroLia.DOCs.Model.Stages;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Undo;
using SelroLia.DOCs.Model.Utils;
using SelroLia.DOCs.Resources.Icons;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Объект-строка справочника.
	/// </summary>
	public partial class ReferenceObject : DesktopObject
	{
		internal readonly Internal.BaseObject _baseObject;

		ClassObject _class;
		Parameters.ReferenceObjectParameters _parameterValues;

		ReferenceObjectCollection _children;
		ReferenceObjectCollection _parents;

		EditData _editData;
		Parameters.ReferenceObjectSystemFields _systemFields;
		ReferenceObjectCollection _versions;

		Stages.ObjectStageInfo _objectStages;

		Dictionary<int, ComplexHierarchyLink> _copiedToRevisionLinks;
		Dictionary<int, IntervalReferenceObject> _copiedToRevisionLinksApplicability;

		DesktopObjectPacketSet<ReferenceObject> _packetSet;

		internal ReferenceObject(Reference reference)
		{
			_baseObject = new Internal.BaseObject(this, reference);
		}

		/// <summary>
		/// Базовый объект, обеспечивающий работу со строкой справочника.
		/// </summary>
		public StateGuidDomainObject BaseObject
		{
			get { return _baseObject; }
		}

		/// <summary>
		/// Справочник, которому принадлежит объект.
		/// </summary>
		public override Reference Reference
		{
			get { return _baseObject.Reference; }
		}

		/// <summary>
		/// Возвращает признак корневого объекта справочника.
		/// </summary>
		internal virtual bool IsRoot
		{
			get { return false; }
		}

		#region Equals

		/// <summary>
		/// Возвращает хеш-код для текущего объекта.
		/// </summary>
		public override int GetHashCode()
		{
			// Delegates to the base object, like Equals, so equal objects share a hash code.
			return _baseObject.GetHashCode();
		}

		/// <summary>
		/// Возвращает значение, указывающее, равен ли данный объект указанному объекту.
		/// </summary>
		public override bool Equals(
			object obj)
		{
			var reference = obj as ReferenceObject;

			// A non-ReferenceObject argument falls back to the base comparison.
			if (reference == null)
				return base.Equals(obj);

			return _baseObject.Equals(reference._baseObject);
		}

		/// <summary>
		/// Возвращает значение, указывающее, что данные комплексные типы имеют одинаковое значение.
		/// </summary>
		/// <param name="obj1">Первый объект справочника.</param>
		/// <param name="obj2">Второй объект справочника.</param>
		/// <returns>True, если obj1 равен obj2; в противном случае — False.</returns>
		public static bool operator ==(
			ReferenceObject obj1,
			ReferenceObject obj2)
		{
			// Resolves to object.Equals(object, object). Two nulls are equal, null and non-null
			// are not, and otherwise the virtual Equals is used.
			return Equals(obj1, obj2);
		}

		/// <summary>
		/// Возвращает значение, указывающее, различаются ли комплексные типы.
		/// </summary>
		/// <param name="obj1">Первый объект справочника.</param>
		/// <param name="obj2">Второй объект справочника.</param>
		/// <returns>True, если obj1 не равен obj2; в противном случае — False.</returns>
		public static bool operator !=(
			ReferenceObject obj1,
			ReferenceObject obj2)
		{
			return !(obj1 == obj2);
		}

		#endregion

		/// <summary>
		/// Описание объекта справочника (по указанному шаблону).
		/// </summary>
		public sealed override string ToString()
		{
			// Added objects skip the class formatter and use the base description.
			if (!IsAdded)
			{
				var classObject = Class;

				if (classObject != null && classObject.Formatter != null &&
					!classObject.Formatter.IsEmpty)
				{
					return classObject.Formatter.GetString(this);
				}
			}

			return ToStringBase();
		}

		/// <summary>
		/// Описание объекта справочника (по указанному шаблону).
		/// </summary>
		protected virtual string ToStringBase()
		{
			return _baseObject.ToString();
		}

		/// <summary>
		/// Группа справочника, к которому принадлежит объект.
		/// </summary>
		internal override ParameterGroup MainGroup
		{
			get { return Reference.ParameterGroup; }
		}

		/// <summary>
		/// Системный номер объекта. Уникален в пределах группы.
		/// </summary>
		public override int Id
		{
			get { return _baseObject.Id; }
		}

		/// <summary>
		/// Глобальный идентификатор объекта. Уникален всегда.
		/// </summary>
		public override Guid Guid
		{
			get { return _baseObject.Guid; }
		}

		#region Parameters

		/// <summary>
		/// Возвращает параметры объекта.
		/// </summary>
		public override ParameterCollection ParameterValues
		{
			get
			{
				InitializeParameterValues();

				return _parameterValues;
			}
		}

		internal bool IsParameterValuesInitialized
		{
			get { return _parameterValues != null; }
		}

		internal void InitializeParameterValues()
		{
			if (IsParameterValuesInitialized)
				return;
			
			var parameters = CreateParameters();
			// The parameters must belong to this very instance; any other result is rejected.
			if (parameters == null || !ReferenceEquals(parameters.Object, this))
				throw new InvalidOperationException("parameterValues");

			// Only parameters without a container are initialized. !IsAdded tells them whether the
			// object is already saved.
			if (parameters.Container == null)
				parameters.Initialize(!IsAdded);

			_parameterValues = parameters;
		}

		/// <summary>
		/// Возвращает параметры объекта справочника.
		/// </summary>
		protected virtual ReferenceObjectParameters CreateParameters()
		{
			return ReferenceObjectParameters.CreateInstance(this);
		}

		#endregion

		#region SystemFields

		/// <summary>
		/// Параметры объекта справочника, которые описывают его состояние (Открыт, Закрыт, На пересмотре, Опубликован и т.д.) и ответственных пользователей.
		/// </summary>
		public ReferenceObjectSystemFields SystemFields
		{
			get
			{
				return _systemFields ?? (_systemFields = new ReferenceObjectSystemFields(_baseObject));
			}
		}

		#endregion

		#region Context hierarchy

		/// <summary>
		/// Определяет, имеет ли объект справочника подобъекты (то есть могут ли отображаться в структурном
		/// дереве его потомки). Если у объекта есть потомки, то он может быть раскрыт в дереве.
		/// </summary>
		public bool HasChildren
		{
			get
			{
				if (Children == null)
				{
					return false;
				}
				
				// The result is cached in ObjectInfo, so later reads make no server call.
				if (!_baseObject.ObjectInfo.HasChildren.HasValue)
				{
					// Once the children are loaded, their count decides the value without a query.
					if (Children._loader.State == LoadState.Loaded)
					{
						// Определилось во время загрузки HasChildren
						_baseObject.ObjectInfo.HasChildren = (Children.CountLoaded > 0);
					}
					else if (!IsNew)
					{
						_baseObject.ObjectInfo.HasChildren = SelroLia.DOCs.Model.Internal.Loaders.ChildObjectsInfoLoader.LoadHasChildren(
							Reference.Connection, Id, Reference.ParameterGroup.Id,
						new SelroLia.DOCs.Data.ObjectLoadSettings 
						{
							LoadDeleted = Children.LoadSettings.LoadDeleted ? SelroLia.DOCs.Data.DeletedLoadSettings.Load :
								SelroLia.DOCs.Data.DeletedLoadSettings.NotLoad
						});
					}
				}

				return _baseObject.ObjectInfo.HasChildren.GetValueOrDefault();
			}
		}

		/// <summary>
		/// Возвращает значение, указывающее, загружен ли HasChildren.
		/// </summary>
		public bool IsHasChildrenLoaded
		{
			get
			{
				if (Children == null)
				{
					return true;
				}
				
				if (!_baseObject.ObjectInfo.HasChildren.HasValue)
				{
					if (Children._loader.State == LoadState.Loaded)
					{
						// Определилось во время загрузки HasChildren
						return true;
					}
					
					// False only in the case where HasChildren would query the server.
					if (!IsNew)
					{
						return false;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Определяет, имеет ли объект справочника подпапки. Значение имеет смысл только для объекта-папки.
		/// Подобъекты, не являющиеся папками, не считаются подпапками, даже если они их включают в свой состав.
		/// </summary>
		public bool HasSubfolders
		{
			// Reading this may trigger the HasChildren server query.
			get { return HasChildren && _baseObject.ObjectInfo.HasSubfolders; }
		}

		/// <summary>
		/// Возвращает родительский объект справочника. При наличии приоритетного родительского объекта
		/// возвращает именно его, иначе возвращает один из родительских объектов. Родительский объект
		/// может отсутствовать, тогда возвращает null.
		/// Значение null интерпретируется как отсутствие родительского объекта.
		/// </summary>
		public ReferenceObject Parent
		{
			get
			{
				ReferenceObject parent = null;
				switch (Reference.ParameterGroup.HierarchyType)
				{
					case ReferenceHierarchyType.Simple:
						parent = _baseObject.Parent;
						// The root is reported as no parent.
						if (parent != null && parent.IsRoot)
							parent = null;

						if (parent == null && _baseObject.ObjectInfo.ParentId != 0)
						{
							var reference = Reference;
							// A slave reference, or one in the other prototype mode, may not find
							// the parent. The lookup then uses a new reference in the object's own
							// prototype mode.
							if (Reference.IsSlave || Reference.PrototypeMode != IsPrototype)
							{
								reference = reference.ParameterGroup.ReferenceInfo.CreateReference(IsPrototype);
								reference.ConfigurationSettings = Reference.ConfigurationSettings;
							}

							parent = reference.Find(_baseObject.ObjectInfo.ParentId);
							if (parent != null)
							{
								if (!ReferenceEquals(Reference, reference))
								{
									// The parent found in the other reference is copied into this
									// reference, so the returned parent always belongs to
									// Reference.
									parent = parent.CopyTo(Reference, false);
								}

								// Cached, so later reads skip the lookup until the cached parent
								// changes.
								_baseObject.Parent = parent;
							}
						}
						
						break;

					case ReferenceHierarchyType.Complex:
						var parentLinks = Parents.GetHierarchyLinks();
						if (parentLinks.Count > 0)
							parent = (parentLinks.FirstOrDefault(l => l.IsPrimary) ?? parentLinks[0]).ParentObject;
						
						break;
				}

				return parent;
			}
		}

		/// <summary>
		/// Возвращает родительский объект справочника. При наличии приоритетного родительского объекта
		/// возвращает именно его, иначе возвращает один из родительских объектов. Родительский объект
		/// может отсутствовать, тогда возвращает null.
		/// Значение null интерпретируется как отсутствие родительского объекта.
		/// </summary>
		public async ValueTask<ReferenceObject> GetParentAsync(CancellationToken token = default)
		{
			ReferenceObject parent = null;
			switch (Reference.ParameterGroup.HierarchyType)
			{
				case ReferenceHierarchyType.Simple:
					parent = _baseObject.Parent;
					if (parent != null && parent.IsRoot)
						parent = null;

					if (parent == null && _baseObject.ObjectInfo.ParentId != 0)
					{
						var reference = Reference;
						if (Reference.IsSlave || Reference.PrototypeMode != IsPrototype)
						{
							// As in the synchronous getter, the configuration settings are
							// assigned to this reference.
							reference = reference.ParameterGroup.ReferenceInfo.CreateReference(IsPrototype);
							reference.ConfigurationSettings = Reference.ConfigurationSettings;
						}

						parent = await reference.FindAsync(_baseObject.ObjectInfo.ParentId, token).ConfigureAwait(false);
						if (parent != null)
						{
							if (!ReferenceEquals(Reference, reference))
							{
								parent = parent.CopyTo(Reference, false);
							}

							_baseObject.Parent = parent;
						}
					}
					
					break;

				case ReferenceHierarchyType.Complex:
					var parentLinks = await Parents.GetHierarchyLinksAsync(token).ConfigureAwait(false);
					if (parentLinks.Count > 0)
					{
						var link = parentLinks.FirstOrDefault(l => l.IsPrimary) ?? parentLinks[0];
						parent = link.ParentObject;
					}

					break;
			}

			return parent;
		}

		/// <summary>
		/// Возвращает значение, указывающее, загружен ли родительский объект.
		/// </summary>
		public bool IsParentLoaded
		{
			get
			{
				bool isLoaded;
				switch (Reference.ParameterGroup.HierarchyType)
				{
					case ReferenceHierarchyType.Simple:
						// The parent counts as loaded when a real parent is cached, or when the
						// root is cached and ParentId is 0. A cached root with a non-zero ParentId
						// still needs a lookup.
						isLoaded = _baseObject.Parent != null && (_baseObject.ObjectInfo.ParentId == 0 || !_baseObject.Parent.IsRoot);
						break;

					case ReferenceHierarchyType.Complex:
						isLoaded = _parents?.State == LoadState.Loaded;
						break;
						
					default:
						// Hierarchy types other than Simple and Complex have no parent to load.
						isLoaded = true;
						break;
				}

				return isLoaded;
			}
		}

		/// <summary>
		/// Новый родительский объект. Действителен для объектов в режиме редактирования.
		/// Свойство Parent содержит текущий (прежний) родительский объект.
		/// Если при редактировании родительский объект не менялся, то свойство имеет значение null.
		/// </summary>
		public ReferenceObject NewParent
		{
			get
			{
				// Meaningful only while the object is being changed; otherwise always null.
				if (Changing && _editData != null)
					return _editData.NewParent;
				return null;
			}
		}

		/// <summary>
		/// Перемещает объект в другого родителя.
		/// Метод применим только для справочников с простой структурной связью.
		/// </summary>
		public virtual bool SetParent(
			ReferenceObject parentObject)
		{
			ValidateChanging();

			// Runs before the hierarchy-type check, so setting the current parent clears any
			// pending move in any hierarchy.
			if (parentObject == Parent)
			{
				_editData.NewParent = null;
				return false;
			}

			if (Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Simple)
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.SetParentInNotSimpleHierarchyReferenceError);

			if (this == parentObject)
				throw new InvalidOperationException(SelroLia.DOCs.Resources.Strings.Messages.SetParentBySelfError);

			ValidateParentObject(parentObject);

			// A null parent is stored as the root, so NewParent is non-null for a move to the top
			// level.
			_editData.NewParent = parentObject == null ? Reference.Root : parentObject;

			_baseObject.IsModified = true;

			return true;
		}

		/// <summary>
		/// Возвращает признак, что объект можно переместить к указанному родительскому объекту.
		/// </summary>
		/// <param name="parentObject">Родительский объект, нового местоположения.</param>
		public bool CanSetParent(
			ReferenceObject parentObject)
		{
			// Uses the object's current class and never throws.
			return ValidateParentObject(parentObject, null, false);
		}

		/// <summary>
		/// Проверяет возможность перемещения объекта в другого родителя.
		/// </summary>
		/// <returns>True, если перемещение возможно, иначе генерируется исключение ArgumentException или ObjectClassesNotCompatibleException.</returns>
		public virtual bool ValidateParentObject(
			ReferenceObject parentObject,
			ClassObject classObject = null,
			bool throwOnError = true)
		{
			if (classObject == null)
				classObject = Class;

			if (parentObject == null)
			{
				// A null parent means top-level placement. It is refused only in a hierarchy with
				// classes whose class forbids creation in the root.
				if (Reference.ParameterGroup.HasHierarchy &&
					Reference.ParameterGroup.SupportsClasses && !classObject.CanCreateInRoot)
				{
					if (!throwOnError)
						return false;

					throw new ArgumentException(string.Format(
						SelroLia.DOCs.Resources.Strings.Messages.ObjectsOfCurrentClassCantBeRootError,
						classObject, Reference.ParameterGroup), nameof(parentObject));
				}
			}
			else
			{
				if (!Reference.ParameterGroup.HasHierarchy)
				{
					if (!throwOnError)
						return false;

					throw new ArgumentException(
						SelroLia.DOCs.Resources.Strings.Messages.ObjectWithoutHierarchyCantHasParentError,
						nameof(parentObject));
				}

				// The new parent must already be saved.
				if (parentObject._baseObject.IsAdded)
				{
					if (!throwOnError)
						return false;

					throw new ArgumentException(
						string.Format(SelroLia.DOCs.Resources.Strings.Messages.SetParentToAddedObjectError,
						parentObject), nameof(parentObject));
				}

				if (!parentObject._baseObject.CheckExistence(Reference.CheckHierarchyWhenChanging))
				{
					if (!throwOnError)
						return false;

					throw new ArgumentException(
						string.Format(SelroLia.DOCs.Resources.Strings.Messages.SetParentToDeletedObject,
						parentObject), nameof(parentObject));
				}

				if (Reference.ParameterGroup.SupportsClasses && !parentObject.CanCreateChildObject(classObject))
				{
					if (!throwOnError)
						return false;

					throw new ObjectClassesNotCompatibleException(Reference, classObject, parentObject);
				}

				// A prototype may move only under a prototype. A non-prototype under a prototype
				// parent is not checked here.
				if (IsPrototype && !parentObject.IsPrototype)
				{
					if (!throwOnError)
						return false;

					throw new ArgumentException(
						string.Format(SelroLia.DOCs.Resources.Strings.Messages.MovePrototypeToNotPrototypeObjectError,
						this, parentObject), nameof(parentObject));
				}

				// If the object appears on the candidate parent's path, the parent is one of its
				// descendants. Moving there would make a cycle.
				if (!parentObject.Reference.ParameterGroup.SupportsStructureTypes &&
					parentObject.GetPath().Contains(this))
				{
					if (!throwOnError)
						return false;

					throw new ArgumentException(
						string.Format(SelroLia.DOCs.Resources.Strings.Messages.IncludingParentIntoChildError,
						parentObject, this), nameof(parentObject));
				}

            	// The complex-link check decides for itself whether to throw. A false result is
            	// returned as is.
            	if (parentObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex &&
					!parentObject.Reference.ValidateNewComplexHierarchyLink(parentObject, this, classObject, throwOnError))
				{
					return false;
				}
			}

			return true;
		}

		public void SetOwnerUser(UserReferenceObject owner)
		{
			// Uses the batch owner API with a single-item collection.
			Reference.SetObjectsOwner(new SingleItemCollection<ReferenceObject>(this), owner);
		}

		public ValueTask SetOwnerUserAsync(UserReferenceObject owner, CancellationToken cancellationToken)
		{
			return Reference.SetObjectsOwnerAsync(
				new SingleItemCollection<ReferenceObject>(this),
				owner,
				cancellationToken);
		}

		/// <summary>
		/// Возвращает простые связи сложной структурной иерархии, где данный объект является дочерним.
		/// Все родительские объекты возвращаемой коллекции имеют тип "Папка".
		/// </summary>
		public ReferenceObjectCollection Parents
		{
			get
			{
				if (_parents == null && Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex)
				{
					var collection = Reference.CreateReferenceObjectCollection(this, null, false);
					// The cast assumes the collection uses the complex-hierarchy loader. The flag
					// makes it load parent links instead of child links.
					if (collection != null)
						((Internal.Loaders.ObjectComplexHierarchyLoader)collection._loader).LoadParents = true;

					_parents = collection;
				}

				// Always null outside a complex hierarchy.
				return _parents;
			}
		}

		/// <summary>
		/// Возвращает значение, указывающее, загружены ли родительские объекты для текущего объекта справочника.
		/// </summary>
		public bool IsParentsLoaded
		{
			get
			{
				// Always true outside a complex hierarchy.
				return Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex ||
					_parents?.State == LoadState.Loaded;
			}
		}

		/// <summary>
		/// Содержит дочерние объекты текущего объекта справочника.
		/// </summary>
		public ReferenceObjectCollection Children
		{
			get
			{
				if (_children == null)
					Children = Reference.CreateReferenceObjectCollection(this, null, false);

				return _children;
			}
			internal set { _children = value; }
		}

		/// <summary>
		/// Возвращает значение, указывающее, загружены ли дочерние объекты текущего объекта справочника.
		/// </summary>
		public bool IsChildrenLoaded
		{
			get { return _children != null && _children.State == LoadState.Loaded; }
		}

		internal ReferenceObjectCollection GetChildrenInternal()
		{
			// Returns the collection without creating it, unlike Children.
			return _children;
		}

		#endregion

		#region Class

		/// <summary>
		/// Класс объекта.
		/// </summary>
		public ClassObject Class
		{
			get { return _class; }
			internal set
			{
				// Cached parameter values and links depend on the class. They are dropped so they
				// are rebuilt for the new class.
				if (_class != value)
				{
					_parameterValues = null;
					_links = null;

					_class = value;
				}
			}
		}

		#endregion

		#region Private folder

		/// <summary>
		/// Возвращает признак, что объект является личной папкой текущего пользователя.
		/// </summary>
		public bool IsPrivateFolder
		{
			get { return _baseObject.ObjectInfo.PrivateFolder; }
		}

		/// <summary>
		/// Возвращает значение, указывающее, находится ли данный объект в личной папке одного из пользователей.
		/// </summary>
		/// <returns>True, если объект находится в личной папке; в противном случае — False.</returns>
		public bool IsInPrivateFolder
		{
			// Owner ids of 0 or less mean the object is not in a private folder.
			get { return _baseObject.ObjectInfo.PrivateFolderOwnerId > 0; }
		}

		#endregion

		#region Edit/Delete

		/// <summary>
		/// Возвращает признак, что текущий пользователь имеет права на редактирование объекта справочника.
		/// </summary>
		public sealed override bool CanEdit
		{
			get { return ValidateCanEdit(false); }
		}

		private bool ValidateCanEdit(bool throwOnError)
		{
			if (!Reference.CheckLicense(Class, throwOnError))
				return false;

			if (Reference.ParameterGroup.ReferenceGroup.ActivityStatus !=
				GroupActivityStatus.Normal)
			{
				//Вы не можете редактировать строки в справочнике, т.к. он не активен.
				//Активируйте справочник или его состояние и повторите действие.
				if (!throwOnError)
					return false;

				throw new InvalidOperationException(
					SelroLia.DOCs.Resources.Strings.Messages.NeedActivateReferenceBeforeEditObjectError);
			}

			if (_baseObject.ObjectInfo.SystemType == Data.SystemObjectType.System)
			{
				if (!throwOnError)
					return false;

				throw new InvalidOperationException(string.Format(
					SelroLia.DOCs.Resources.Strings.Messages.EditSystemObjectError, this));
			}

			// New objects return here after the licence, activity and system-object checks. They
			// skip the checks for actuality, deletion, checkout, design context and dates.
			if (_baseObject.IsAdded)
				return true; // Новый объект может править даже не имеющий полные права пользователь

			if (IsNotActual)
			{
				//Невозможно редактировать не актуальную копию. Выберите версию объекта из истории справочника.
				if (!throwOnError)
					return false;

				throw new EditNotActualCopyOfObjectException();
			}

			if (_baseObject.ObjectInfo.MasterServerId > 0)
			{
				if (!throwOnError)
					return false;

				throw new InvalidOperationException(
					SelroLia.DOCs.Resources.Strings.Messages.NoRightsToEditObject);
			}

			//Нельзя изменить удалённый объект.
			//Вам необходимо удалить его окончательно или восстановить
			if (_baseObject.IsDeleted || IsInRecycleBin)
			{
				if (!throwOnError)
					return false;

				throw new InvalidOperationException(
					SelroLia.DOCs.Resources.Strings.Messages.EditDeletedObjectError);
			}

			//Если редактируем системный объект (см. свойство SystemType выше), не имея прав на страницу (IsMaster),
			//Нет права на страницу - нет права делать действие.
			if (!IsMaster && !MasterObject.ValidateCanEdit(throwOnError))
			{
				return false;
			}

			if (Reference.ParameterGroup.SupportsDesktop)
			{
				if (!IsActualVersion)
				{
					//Нельзя редактировать устаревшую версию объекта.
					//Выберите актуальную версию (последнюю версию) объекта и повторите операцию редактирования.
					if (!throwOnError)
						return false;

					throw new InvalidOperationException(String.Format(
						SelroLia.DOCs.Resources.Strings.Messages.CannotEditNotActualObjectVersion, ToString()));
				}
				else if (!IsCheckedOutByCurrentUser)
				{
					//Перед вызовом данной функции объект необходимо забронировать.
					//Объект <{0}> не может быть отредактирован, так как не забронирован
					if (!throwOnError)
						return false;

					throw new InvalidOperationException(string.Format(
						SelroLia.DOCs.Resources.Strings.Messages.ObjectIsNotCheckedOutError, this));
				}
				else if (LockState == ReferenceObjectLockState.CheckedOutForDelete)
				{
					//Нельзя отредактировать объект, забронированный под удаление.
					//Сначала отмените бронирование, затем измените объект и забронируйте для удаления
					if (!throwOnError)
						return false;

					throw new InvalidOperationException(
						SelroLia.DOCs.Resources.Strings.Messages.EditCheckedOutForDeleteObjectError);
				}
			}
			else if (LockState == ReferenceObjectLockState.LockedByOtherUser)
			{
				if (!Reference.Connection.IsSystem)
				{
					if (!throwOnError)
						return false;

					throw new ObjectLockErrorException(); // Объект заблокирован другим пользователем. Действие запрещено
				}
			}

			// Design-context, structure-type and activity-date rules apply only to non-system
			// connections in references that do not use a complex hierarchy.
			if (!Reference.Connection.IsSystem &&
				Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
			{
				if (Reference.ParameterGroup.SupportsDesignContexts)
				{
					if (SystemFields.DeletedInDesignContext)
					{
						//Вы редактируете объект версии, помеченный на удаление в среде проектирования.
						if (!throwOnError)
							return false;

						throw new InvalidOperationException(
							SelroLia.DOCs.Resources.Strings.Messages.EditDeletedInDesignContextObjectError);
					}

					var activeContext = Reference.ConfigurationSettings.ActiveDesignContext;
					if (activeContext != null && SystemFields.DesignContextId != activeContext.Id)
					{
						//Вы не можете модифицировать данный объект, т.к. он создан в другой среде проектирования.
						if (!throwOnError)
							return false;

						throw new InvalidOperationException(
							SelroLia.DOCs.Resources.Strings.Messages.CannotEditObjectInCreatedInAnotherContextError);
					}

					// A null DesignContext makes the comparison false, so the check passes.
					if (Reference.ConfigurationSettings.DesignContext?.ValidateEditByCurrentUser(throwOnError) == false)
					{
						return false;
					}
				}

				// Returns false without throwing, even when throwOnError is true.
				if (!Reference.UserHasAccessToEditObjectsInCurrentStructureType(false))
				{
					return false;
				}

				if (Reference.ParameterGroup.SupportsActivityDates && !Reference.ConfigurationSettings.DisableCheckByActiveDate)
				{
					var endDate = SystemFields.EndDate;
					// если эта дата есть и она не позже сегодняшнего дня, вернуть false
					if (endDate != null && endDate <= DateTime.Today)
					{
						// Объекты с закрытыми датами активности нельзя редактировать.
						if (!throwOnError)
							return false;

						throw new InvalidOperationException(
							SelroLia.DOCs.Resources.Strings.Messages.CanNotEditObjectsWithClosedEndDate);
					}
				}
			}

			// Runs last, so a subclass check sees only objects that passed every base rule.
			if (!OnValidateEdit(throwOnError))
				return false;

			return true;
		}

		private bool ValidateEdit(bool throwOnError)
		{
			if (!ValidateCanEdit(throwOnError))
				return false;

			// Unlike CanEdit, this also requires the master object to be in edit mode.
			if (!IsMaster && !MasterObject.Changing)
			{
				//Если не карточка, то не редактируем и не записываем
				if (!throwOnError)
					return false;

				throw new InvalidOperationException(
					string.Format(SelroLia.DOCs.Resources.Strings.Messages.MasterObjectNotInEditModeError, MasterObject));
			}

			return true;
		}

		//
		// Summary:
		//     Проверяет возможность редактирования объекта. Используется при начале изменений
		//     объекта, если объект наследует этот базовый тип.
		// Parameters:
		//   throwOnError:
		//     True, если необходимо сгенерировать исключение при невозможности редактирования.
		protected virtual bool OnValidateEdit(bool throwOnError)
		{
			return true;
		}

		/// <summary>
		/// Возвращает признак, что текущий пользователь имеет права на удаление объекта справочника.
		/// </summary>
		public sealed override bool CanDelete
		{
			get { return ValidateDelete(false); }
		}

		internal bool ValidateDelete(bool throwOnError)
		{
			// These two checks run only when throwing. CanDelete passes false, so it does not
			// consider whether this object or its master object is being edited.
			if (throwOnError)
			{
				if (Changing)
				{
					throw new InvalidOperationException(
						//Вы не можете удалить объект, по которому вызвали метод BeginChanges.
						SelroLia.DOCs.Resources.Strings.Messages.RemoveCheckedOutForEditObjectError);
				}
				if (!IsMaster && !MasterObject.Changing)
				{
					//Если не карточка, то не удаляем
					throw new InvalidOperationException(
						SelroLia.DOCs.Resources.Strings.Messages.RemoveObjectWithMasterObjectNotInEditModeError);
				}
			}

			if (!Reference.CheckLicense(Class, throwOnError))
				return false;

			if (Reference.ParameterGroup.ReferenceGroup.ActivityStatus !=
				GroupActivityStatus.Normal)
			{
				//Невозможно удалить объект справочника, который неактивен.
				//Активируйте справочник или его состояние и повторите действие.
				if (!throwOnError)
					return false;

				throw new InvalidOperationException(
					SelroLia.DOCs.Resources.Strings.Messages.RemoveObjectOfInnactiveReferenceError);
			}

			// Deletion rejects every system type but NotSystem, while editing rejects only
			// System.
			if (_baseObject.ObjectInfo.SystemType != Data.SystemObjectType.NotSystem)
			{
				//Удаление системного объекта недопустимо.
				if (!throwOnError)
					return false;

				throw new InvalidOperationException(string.Format(
					SelroLia.DOCs.Resources.Strings.Messages.RemoveSystemObjectError, this));
			}

			if (IsNotActual)
			{
				//Удаление не актуальной копии объекта не разрешено.
				if (!throwOnError)
					return false;

				throw new InvalidOperationException(
					SelroLia.DOCs.Resources.Strings.Messages.DeleteNotActualCopyOfObjectError);
			}

			// A saved object in a desktop reference cannot be deleted here; only added ones pass.
			if (!_baseObject.IsAdded && Reference.ParameterGroup.SupportsDesktop)
			{
				//Для удаления объекта справочника {0}, воспользуйтесь закладкой 'Материализация' или 'Бронирование' рабочего стола
				if (!throwOnError)
					return false;

				throw new InvalidOperationException(string.Format(
					SelroLia.DOCs.Resources.Strings.Messages.UseDesktopToDeleteObjectsOfCurrentReference,
					Reference.ParameterGroup));
			}

			if (Reference.ParameterGroup.SupportsDesignContexts &&
				Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
			{
				var activeContext = Reference.ConfigurationSettings?.ActiveDesignContext;
				if (activeContext != null && _baseObject.ObjectInfo.DesignContextId != activeContext.Id)
				{
					//Вы не можете удалить этот объект, так как он создан в другой среде проектирования.
					if (!throwOnError)
						return false;

					throw new InvalidOperationException(
						SelroLia.DOCs.Resources.Strings.Messages.CannotDeleteObjectCreatedInAnotherContext);
				}
			}
			
			if (MainGroup.HierarchyType == ReferenceHierarchyType.Complex)
			{// Проверка доступа для удаления связи иерархии.
				// Only the primary, or else the first, parent link's permission is checked.
				var parent = Parent;
				if (parent != null &&
					!AccessRights.IsCommandAllowed(AccessType.Object.ObjectDeleteHierarchyLink, parent))
				{
					//Удаление иерархической связи запрещено, вы не имеете достаточно прав для удаления объекта {0} из иерархии.
					if (!throwOnError)
						return false;

					throw new InvalidOperationException(string.Format(
						SelroLia.DOCs.Resources.Strings.Messages.DeleteHierarchyLinkDeniedError, parent));
				}
			}

			return OnValidateDelete(throwOnError);
		}

		//
		// Summary:
		//     Проверяет возможность удаления объекта. Используется при начале удалении объекта,
		//     если объект наследует этот базовый тип.
		// Parameters:
		//   throwOnError:
		//     True, если необходимо сгенерировать исключение при невозможности удаления.
		protected virtual bool OnValidateDelete(bool throwOnError)
		{
			return true;
		}

		#endregion

		/// <summary>
		/// Возвращает значение, указывающее, указывает ли данная версия объекта на его актуальное состояние.
		/// Равно false, если данная версия является устаревшей.
		/// </summary>
		public bool IsActualVersion
		{
			// An object checked out by the current user always counts as the actual version.
			get { return _baseObject.ObjectInfo.IsActualVersion || IsCheckedOutByCurrentUser; }
		}

		/// <summary>
		/// Проверяет, является ли объект справочника устаревшей версией.
		/// </summary>
		public bool CheckIsObjectVersionActual()
		{
			// Local conditions are checked first, so the server is asked only when they pass.
			if (_baseObject.IsDeleted || _baseObject.SuperObject.LockState == ReferenceObjectLockState.CheckedOutForDelete || !IsActualVersion)
				return false;

			return Reference.Connection.Server.CheckIsObjectVersionActual(Reference.ParameterGroup.Id, _baseObject.Id, _baseObject.ObjectInfo.Version, _baseObject.ObjectInfo.EditDate);
		}

		/// <summary>
		/// Указывает, что все изменения, внесённые в данный объект, внесены на страницу.
		/// </summary>
		public bool AttachToMasterObject
		{
			get
			{
				return _editData != null && _editData.AttachToMasterObject;
			}
			set
			{
				// Ignored when the object has no edit data.
				if (_editData != null)
					_editData.AttachToMasterObject = value;
			}
		}

		/// <summary>
		/// Возвращает или задает признак новизны объекта справочника.
		/// </summary>
		public sealed override bool IsAdded
		{
			get { return BaseObject.IsAdded; }
			internal set { BaseObject.IsAdded = value; }
		}

		/// <summary>
		/// Возвращает признак того, что объект необходимо сохранить, чтобы получить его ссылку.
		/// Для новых объектов ссылка не действительна.
		/// </summary>
		public sealed override bool IsNew
		{
			get
			{
				// Operator precedence makes this Id == 0 || IsAdded || Prototype != null ||
				// (SaveSet != null && IsPartial); a partial object counts as new only while it has
				// a save set.
				return Id == 0 || IsAdded || Prototype != null || SaveSet != null && IsPartial;

			}
		}

		/// <summary>
		/// Возвращает признак того, что объект загружен частично. Такой объект нельзя сохранять на сервер.
		/// </summary>
		public bool IsPartial
		{
			get { return _baseObject.ObjectInfo.Partial; }
		}

		/// <summary>
		/// Возвращает или задает признак удаленности объекта.
		/// </summary>
		public sealed override bool IsDeleted
		{
			get { return BaseObject.IsDeleted; }
			internal set { BaseObject.IsDeleted = value; }
		}

		/// <summary>
		/// Возвращает признак модифицированности объекта.
		/// </summary>
		public override bool IsModified
		{
			get { return BaseObject.IsModified; }
		}

		/// <summary>
		/// Возвращает признак модифицированности, не учитывая параметры.
		/// </summary>
		public override bool IsChanged
		{
			get { return BaseObject.IsChanged; }
		}

		/// <summary>
		/// Прототипный объект.
		/// </summary>
		public bool IsPrototype
		{
			get { return _baseObject.ObjectInfo.Prototype; }
		}

		internal bool CanCheckExistence
		{
			// Existence can be checked only for objects that are saved and fully loaded.
			get { return !IsAdded && !IsPartial; }
		}

		#region Редактирование

		/// <summary>
		/// Начинает редактирование объекта.
		/// </summary>
		public override void BeginChanges()
		{
			BeginChanges(true);
		}

		/// <summary>
		/// Начинает редактирование объекта.
		/// </summary>
		public void BeginChanges(bool reload = true)
		{
			BeginChanges(true, out ReferenceObject actualObject, reload);
			// A returned actualObject is reported as ObjectNotActualException carrying both
			// objects.
			if (actualObject != null)
				throw new ObjectNotActualException(this, actualObject);
		}

		public bool TryBeginChanges(out ReferenceObject actualObject)
		{
			// Passes throwOnError as false. A refusal comes back as false, with actualObject set
			// when it was reported.
			return BeginChanges(false, out actualObject);
		}

		private bool BeginChanges(bool throwOnError, out ReferenceObject actualObject, bool reload = true)
		{
			bool isEditing = false;

			try
			{
				isEditing = TryBeginChanges(throwOnError, out actualObject, reload);
			}
			finally
			{
				// isEditing stays false when BeginChangesInternal throws, so Unlock runs both on a
				// refused start and on an exception.
				if (!isEditing)
				{
					Unlock();
				}
			}

			if (!isEditing)
			{
				return false;
			}

			// OnBeginChanges is reached only after editing has actually started, and it runs under
			// the BeginChanges lock of the edit data.
			using (_editData.Lock(EditData.LockType.BeginChanges))
			{
				OnBeginChanges(IsAdded);
			}

			return true;
		}

		public override ValueTask BeginChangesAsync(CancellationToken token = default)
		{
			return BeginChangesAsync(true, token);
		}

		public async ValueTask BeginChangesAsync(bool reload = true, CancellationToken token = default)
		{
			var res = await BeginChangesAsync(true, reload, token).ConfigureAwait(false);
			if (res.Item2 != null)
				throw new ObjectNotActualException(this, res.Item2);
		}
		
		private async ValueTask<(bool, ReferenceObject)> BeginChangesAsync(bool throwOnError, bool reload = true, CancellationToken token = default)
		{
			(bool, ReferenceObject) result = (false, null);
			try
			{
				result = await TryBeginChangesAsync(throwOnError, reload, token).ConfigureAwait(false);
			}
			finally
			{
				if (!result.Item1)
				{
					await UnlockAsync(token).ConfigureAwait(false);
				}
			}

			if (!result.Item1)
			{
				return result;
			}

			using (_editData.Lock(EditData.LockType.BeginChanges))
			{
				OnBeginChanges(IsAdded);
			}
			return result;
		}

		#endregion

		internal void AfterInitialize(ReferenceObject parentObject, ReferenceObject prototype, bool raiseCreating, bool forRevision = false, CopyReferenceObjectsContext context = null)
		{
			Internal.ReferenceObjectInfo objectInfo = _baseObject.ObjectInfo;
			ParameterGroup referenceGroup = Reference.ParameterGroup;

			bool parameterized = referenceGroup.IsReference;
			var hierarchyType = referenceGroup.HierarchyType;
			bool simpleHierarchy = hierarchyType == ReferenceHierarchyType.Simple;
			bool complexHierarchy = hierarchyType == ReferenceHierarchyType.Complex;

			var editData = new EditData {ChangingObject = this};
			_editData = editData;

			_editData.Copies.Add((ReferenceObject)null);

			_editData.Initializing = true;
			bool isCopy = prototype != null;
			_editData.Prototype = prototype;
			_editData.IsCopy = isCopy;

			// Назначается родитель
			if (complexHierarchy && !parentObject.IsRoot)
			{
				// Нужно сначала назначить Root, т.к. родительской ссылкой мы ДОЛЖНЫ управлять только самостоятельно
				// Если этого не сделать, а назначить сначала родительскую ссылку, то случится Reset, тогда родительская
				// ссылка будет удалена из this.Parents и мы получим ошибку в будущем.
				_baseObject.Parent = Reference.Root;

				var parentLink = CreateParentLink(parentObject);
				if (parentLink != null)
				{
					parentLink.EndChanges();
					parentLink.IsPrimary = true;
					// ParentId is taken from the created link rather than from parentObject. It
					// stays unset if no link is created.
					objectInfo.ParentId = parentLink.ParentObjectId;
				}
			}
			else
			{
				_baseObject.Parent = parentObject;
				// parentObject is dereferenced on both paths, so it must not be null. A root
				// parent takes this branch even in a complex hierarchy, and no hierarchy link is
				// created for it.
				objectInfo.ParentId = parentObject._baseObject.Id;

				if (simpleHierarchy)
				{
					// Для правильной работы CopyTo сразу указываем, что детей нет
					Children._loader.SetObjects(new List<ReferenceObject>());
				}
			}

			if (referenceGroup.SupportsOrder)
			{
				if (isCopy && objectInfo.DesignContextId > 0)
				{
					// A copy with a design context takes the Order already held in objectInfo plus
					// one, for example 5 becomes 6.
					objectInfo.Order++;
				}
				else if (referenceGroup.Type == ParameterGroupType.TableOneToMany)
				{
					objectInfo.Order = 1;

					// Order becomes one more than the largest existing order. Existing orders 1, 4
					// and 7 give 8; an empty reference gives 1. This loads every object of the
					// reference first.
					var collection = Reference.Objects;
					if (collection != null)
					{
						collection.Load();
						objectInfo.Order += collection.CountLoaded == 0 ? 0
							: collection.Max(o => o._baseObject.ObjectInfo.Order);
					}
				}
				else
				{
					bool setDefaultOrder = true;
					// A "CopyAtPosition" entry must be a ValueTuple of Reference and int. It
					// applies only to the matching reference and sets an explicit order with
					// Reorder on.
					if (context != null
						&& context.Parameters.TryGetValue("CopyAtPosition", out object copyAtPosition)
						&& copyAtPosition is ValueTuple<Reference, int> tuple1)
					{
						if (tuple1.Item1 == Reference)
						{
							setDefaultOrder = false;
							objectInfo.Reorder = true;
							objectInfo.Order = tuple1.Item2;
						}
					}

					if (setDefaultOrder)
					{
						objectInfo.Order = 0; // Сервер сам назначит правильное значение
					}
				}
			}

			if (UndoManager != null)
			{
				// Новые объекты, не имеющие параметров (и иерархию считаем нулевым параметром) изменёнными не считаются
				if (parameterized)
				{
					_baseObject.IsModified = true;
				}

				AddUndoAction(new CreateObjectUndoAction(this));
			}

			// Событие добавления объекта
			if (raiseCreating)
				RaiseReferenceObjectCreating(forRevision);
		}
	}
}
