using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Linq;

using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;


namespace SelroLia.DOCs.Model.Search.Path
{
	/// <summary>
	/// Путь по объектным моделям
	/// </summary>
	public partial class ReferencePath : IList<PathItem>, ICloneable
	{
		/// <summary>
		/// Коллекция элементов пути
		/// </summary>
		protected List<PathItem> Items { get; private set; } = new List<PathItem>();


		/// <summary>
		/// Конструктор класса <see cref="ReferencePath"/>
		/// </summary>
		/// <param name="reference">Объектная модель, относительно которой составляется путь</param>
		public ReferencePath(ReferenceInfo reference) : this(reference.Description)
		{

		}
		/// <summary>
		/// Конструктор класса <see cref="ReferencePath"/>
		/// </summary>
		/// <param name="masterGroup">Корневая группа пути</param>
		public ReferencePath(ParameterGroup masterGroup)
		{
			Items.Add(CreateRootPathItem(masterGroup));
		}
		/// <summary>
		/// Конструктор класса <see cref="ReferencePath"/>
		/// </summary>
		public ReferencePath(ReferencePath source) : this(GetMasterGroup(source))
		{
			// Index 0 is the root already created from the master group; each later item is
			// re-found under this path's current item so that the copy's items belong to the copy
			// and not to the source.
			for (int i = 1; i < source.Items.Count; i++)
				Items.Add(source.Items[i].FindCopyInParent(CurrentItem));
		}
		/// <summary>
		/// Static helper so the null check runs before the chained constructor reads MasterGroup.
		/// </summary>
		private static ParameterGroup GetMasterGroup(ReferencePath source)
		{
			if (source == null)
				throw new ArgumentNullException(nameof(source));
			return source.MasterGroup;
		}
		/// <summary>
		/// Защищённый конструктор класса <see cref="ReferencePath"/>
		/// </summary>
		protected ReferencePath()
		{

		}

		/// <summary>
		/// Создаёт начальный (корневой) элемент пути по переданной группе
		/// </summary>
		/// <param name="group">Группа, для который создаётся элемент пути</param>
		/// <returns>Созданный элемент пути</returns>
		protected virtual GroupPathItem CreateRootPathItem(ParameterGroup group)
		{
			if (group == null)
				throw new ArgumentNullException(nameof(group));

			// A link group as root gets a link item, so items found under it follow the link.
			if (group.Type.IsLink)
				return new LinkPathItem(this, group);

			return new GroupPathItem(this, group);
		}

		/// <summary>
		/// Корневая группа
		/// </summary>
		public ParameterGroup MasterGroup
		{
			get
			{
				// Items[0] is always the root created by CreateRootPathItem, so the cast holds for
				// every path built by the public constructors.
				return ((GroupPathItem)Items[0]).Group;
			}
		}
		/// <summary>
		/// Текущий элемент
		/// </summary>
		public PathItem CurrentItem
		{
			get
			{
				return Items[Items.Count - 1];
			}
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="GroupPathItem"/>
		/// </summary>
		/// <param name="group">Параметрическая группа, которая определяет тип добавляемого элемента</param>
		public void AddGroup(ParameterGroup group)
		{
			AddGroup(group, true);
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="GroupPathItem"/>
		/// </summary>
		/// <param name="group">Параметрическая группа, которая определяет тип добавляемого элемента</param>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddGroup(ParameterGroup group, bool throwOnError)
		{
			if (!TryGetGroupItem(CurrentItem, group, throwOnError, out GroupPathItem item))
				return false;
			Items.Add(item);
			return true;
		}
		private static bool TryGetGroupItem(PathItem currentItem, ParameterGroup group, bool throwOnError,
			out GroupPathItem resultGroupItem)
		{
			resultGroupItem = null;
			if (group == null)
			{
				if (throwOnError)
					throw new ArgumentNullException(nameof(group));
				return false;
			}
			resultGroupItem = currentItem.FindChildItem<GroupPathItem>(group, items =>
				items.FirstOrDefault(i => i.Group == group));
			if (resultGroupItem == null)
			{
				if (throwOnError)
					throw new ArgumentException(nameof(group));
				return false;
			}
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="GroupPathItem"/>
		/// </summary>
		/// <param name="group">Параметрическая группа, которая определяет тип добавляемого элемента</param>
		/// <param name="index">Позиция элемента в пути</param>
		public void AddGroupAt(ParameterGroup group, int index)
		{
			AddGroupAt(group, index, true);
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="GroupPathItem"/>
		/// </summary>
		/// <param name="group">Параметрическая группа, которая определяет тип добавляемого элемента</param>
		/// <param name="index">Позиция элемента в пути</param>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddGroupAt(ParameterGroup group, int index, bool throwOnError)
		{
			// Index 0 is the root and cannot be replaced; index must also be below Count, so this
			// method cannot append at the end (AddGroup does that).
			if (index < 1 || Items.Count <= index)
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}

			// The group is looked up among the children of the item before the insertion point;
			// items after it are not revalidated against the new item.
			if (!TryGetGroupItem(Items[index - 1], group, throwOnError, out GroupPathItem item))
				return false;

			Items.Insert(index, item);
			return true;
		}

		/// <summary>
		/// Добавляет объединённую ссылку
		/// </summary>
		/// <param name="linkGroup">Параметрическая группа ссылки</param>
		[Obsolete("Use AddSwappedLink(linkGroup, true)")]
		public void AddSwappedLink(ParameterGroup linkGroup)
		{
			AddSwappedLink(linkGroup, true);
		}
		/// <summary>
		/// Добавляет объединённую ссылку
		/// </summary>
		/// <param name="linkGroup">Параметрическая группа ссылки</param>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		[Obsolete("Use AddGroup(linkGroup.GetSwappedLink(), throwOnError)")]
		public bool AddSwappedLink(ParameterGroup linkGroup, bool throwOnError)
		{
			return AddGroup(linkGroup.GetSwappedLink(), throwOnError);
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="ChildObjectsPathItem"/> - "Дочерние объекты"
		/// </summary>
		public void AddChildObjects()
		{
			AddChildObjects(true);
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="ChildObjectsPathItem"/> - "Дочерние объекты"
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddChildObjects(bool throwOnError)
		{
			var childObjectsPathItem = CurrentItem.FindChildItem<ChildObjectsPathItem>(
				PathItemType.ChildObjects);
			if (childObjectsPathItem == null)
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			Items.Add(childObjectsPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="AllChildObjectsPathItem"/> — "Все дочерние объекты"
		/// </summary>
		public void AddAllChildObjects()
		{
			AddAllChildObjects(true);
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="AllChildObjectsPathItem"/> — "Все дочерние объекты"
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddAllChildObjects(bool throwOnError)
		{
			var allChildObjectsPathItem = CurrentItem.FindChildItem<AllChildObjectsPathItem>(
				PathItemType.AllChildObjects);
			if (allChildObjectsPathItem == null)
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			Items.Add(allChildObjectsPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="ObjectRemarksPathItem"/>
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddObjectRemarks(bool throwOnError)
		{
			var objectRemarksPathItem = CurrentItem.FindChildItem<ObjectRemarksPathItem>(PathItemType.ObjectRemarks);
			if (objectRemarksPathItem == null)
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			Items.Add(objectRemarksPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="RevisionsPathItem"/>
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddRevisions(bool throwOnError)
		{
			var revisionsPathItem = CurrentItem.FindChildItem<RevisionsPathItem>(PathItemType.Revisions);
			if (revisionsPathItem == null)
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			Items.Add(revisionsPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="StructureTypesPathItem"/>
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		[Obsolete("Function is no longer in use due to changes in the structure types mechanism")]
		public bool AddStructureTypes(bool throwOnError)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="ApplicabilityPathItem"/>
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddApplicability(bool throwOnError)
		{
			var applicabilityPathItem = CurrentItem.FindChildItem<ApplicabilityPathItem>(PathItemType.Applicability);
			if (applicabilityPathItem == null)
			{
				if (throwOnError) throw new InvalidOperationException();
				return false;
			}
			Items.Add(applicabilityPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="StartProductPathItem"/>
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddStartProduct(bool throwOnError)
		{
			var startProductPathItem = CurrentItem.FindChildItem<StartProductPathItem>(PathItemType.StartProduct);
			if (startProductPathItem == null)
			{
				if (throwOnError) throw new InvalidOperationException();
				return false;
			}
			Items.Add(startProductPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="EndProductPathItem"/>
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddEndProduct(bool throwOnError)
		{
			var endProductPathItem = CurrentItem.FindChildItem<EndProductPathItem>(PathItemType.EndProduct);
			if (endProductPathItem == null)
			{
				if (throwOnError) throw new InvalidOperationException();
				return false;
			}
			Items.Add(endProductPathItem);
			return true;
		}

		/// <summary>
		/// Добавить доступ к опциям загрузки
		/// </summary>
		/// <param name="throwOnError">Признак, нужно ли сгенерировать исключение при ошибке добавления</param>
		public bool AddLoadOptions(bool throwOnError = true)
		{
			// Load options are reachable only directly from a root that is a reference, so the
			// path must have exactly one item.
			if (!(CurrentItem is GroupPathItem groupItem))
			{
				if (throwOnError)
					throw new InvalidOperationException(nameof(groupItem));
				return false;
			}
			if (Count != 1 || !groupItem.Group.IsReference)
			{
				if (throwOnError)
					throw new InvalidOperationException(groupItem.Group.Type.Name);
				return false;
			}
			var loadOptionsGroupPathItemPathItem =
				CurrentItem.FindChildItem<Model.Search.Path.LoadOptions.LoadOptionsGroupPathItem>(PathItemType.LoadOptionsGroup) ??
				throw new InvalidOperationException(PathItemType.LoadOptionsGroup.EnumToString());
			Items.Add(loadOptionsGroupPathItemPathItem);
			return true;
		}
		/// <summary>
		/// Добавить доступ к параметру опции загрузки
		/// </summary>
		/// <param name="parameter">Параметр опции загрузки</param>
		/// <param name="throwOnError">Признак, нужно ли сгенерировать исключение при ошибке добавления</param>
		public bool AddLoadOptionsParameter(Model.Search.Path.LoadOptions.LoadOptionsParameter parameter,
			bool throwOnError = true)
		{
			if (CurrentItem.Type != PathItemType.LoadOptionsGroup)
			{
				if (throwOnError)
					throw new InvalidOperationException(nameof(parameter));
				return false;
			}
			PathItem pathItem;
			// Root object and sort field have their own item types and match the first child
			// found; the other parameters are matched by value.
			if (parameter == Model.Search.Path.LoadOptions.LoadOptionsParameter.RootObject)
				pathItem = CurrentItem.FindChildItem<Model.Search.Path.LoadOptions.LoadOptionsRootObjectPathItem>(parameter,
					items => items.FirstOrDefault());
			else if (parameter == Model.Search.Path.LoadOptions.LoadOptionsParameter.SortField)
				pathItem = CurrentItem.FindChildItem<Model.Search.Path.LoadOptions.LoadOptionsSortFieldPathItem>(parameter,
					items => items.FirstOrDefault());
			else
			{
				pathItem = CurrentItem.FindChildItem<Model.Search.Path.LoadOptions.LoadOptionsParameterPathItem>(parameter,
					items => items.FirstOrDefault(i => i.Parameter == parameter));
			}
			if (pathItem == null)
			{
				if (throwOnError)
					throw new InvalidOperationException(parameter.EnumToString());
				return false;
			}
			Items.Add(pathItem);
			return true;
		}

		/// <summary>
		/// Добавить доступ к группе конфигурации
		/// </summary>
		/// <param name="throwOnError">Признак, нужно ли сгенерировать исключение при ошибке добавления</param>
		public bool AddConfigurationGroup(bool throwOnError = true)
		{
			if (!(CurrentItem is GroupPathItem groupItem))
			{
				if (throwOnError)
					throw new InvalidOperationException(nameof(groupItem));
				return false;
			}
			if (Count != 1 || !groupItem.Group.IsReference)
			{
				if (throwOnError)
					throw new InvalidOperationException(groupItem.Group.Type.Name);
				return false;
			}
			var configurationGroupPathItemPathItem =
				CurrentItem.FindChildItem<Model.Search.Path.Configuration.ConfigurationGroupPathItem>(PathItemType.ConfigurationGroup) ??
				throw new InvalidOperationException(PathItemType.ConfigurationGroup.EnumToString());
			Items.Add(configurationGroupPathItemPathItem);
			return true;
		}
		/// <summary>
		/// Добавить доступ к параметру конфигурации
		/// </summary>
		/// <param name="parameter">Параметр конфигурации</param>
		/// <param name="throwOnError">Признак, нужно ли сгенерировать исключение при ошибке добавления</param>
		public bool AddConfigurationParameter(Model.Search.Path.Configuration.ConfigurationParameter parameter,
			bool throwOnError = true)
		{
			if (CurrentItem.Type != PathItemType.ConfigurationGroup)
			{
				if (throwOnError)
					throw new InvalidOperationException(nameof(parameter));
				return false;
			}
			var pathItem = CurrentItem.FindChildItem<Model.Search.Path.Configuration.ConfigurationParameterPathItem>(parameter,
				items => items.FirstOrDefault(i => i.Parameter == parameter));
			if (pathItem == null)
			{
				if (throwOnError)
					throw new InvalidOperationException(parameter.EnumToString());
				return false;
			}
			Items.Add(pathItem);
			return true;
		}

		/// <summary>
		/// Добавляет элемент типа <see cref="ParentHierarchyLinksPathItem"/> - "Вышестоящие иерархические ссылки"
		/// </summary>
		public void AddParentComplexHierarchyLinks()
		{
			AddParentComplexHierarchyLinks(true);
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="ParentHierarchyLinksPathItem"/> - "Вышестоящие иерархические ссылки"
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddParentComplexHierarchyLinks(bool throwOnError)
		{
			var parentComplexHierarchyLinks = CurrentItem.FindChildItem<ParentHierarchyLinksPathItem>(PathItemType.ParentHierarchyLink);
			if (parentComplexHierarchyLinks == null)
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			Items.Add(parentComplexHierarchyLinks);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="ChildHierarchyLinksPathItem"/> - "Нижестоящие иерархические ссылки"
		/// </summary>
		public void AddChildrenComplexHierarchyLinks()
		{
			AddChildrenComplexHierarchyLinks(true);
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="ChildHierarchyLinksPathItem"/> - "Нижестоящие иерархические ссылки"
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddChildrenComplexHierarchyLinks(bool throwOnError)
		{
			var childrenComplexHierarchyLinks = CurrentItem.FindChildItem<ChildHierarchyLinksPathItem>(PathItemType.ChildHierarchyLink);
			if (childrenComplexHierarchyLinks == null)
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			Items.Add(childrenComplexHierarchyLinks);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="AllParentObjectsPathItem"/> - "Все объекты уровнем выше"
		/// </summary>
		public void AddAllParentObjects()
		{
			AddAllParentObjects(true);
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="AllParentObjectsPathItem"/> - "Все объекты уровнем выше"
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddAllParentObjects(bool throwOnError)
		{
			var allParentObjectsPathItem = CurrentItem.FindChildItem<AllParentObjectsPathItem>(PathItemType.AllParentObjects);
			if (allParentObjectsPathItem == null)
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			Items.Add(allParentObjectsPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="ParameterPathItem"/>
		/// </summary>
		/// <param name="parameter">Параметрическая группа, которая определяет тип добавляемого элемента</param>
		public void AddParameter(ParameterInfo parameter)
		{
			AddParameter(parameter, true);
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="ParameterPathItem"/>
		/// </summary>
		/// <param name="parameter">Параметрическая группа, которая определяет тип добавляемого элемента</param>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddParameter(ParameterInfo parameter, bool throwOnError)
		{
			if (parameter == null)
			{
				if (throwOnError)
					throw new ArgumentNullException(nameof(parameter));
				return false;
			}
			if (!(CurrentItem is GroupPathItem groupPathItem))
			{
				if (throwOnError)
					throw new InvalidOperationException($"{nameof(CurrentItem)} is not {nameof(GroupPathItem)}");
				return false;
			}

			ParameterGroup group = groupPathItem.Group;
			// For a link group that is not an any-reference link, parameters are looked up in the
			// slave group.
			if (group.IsLinkGroup && !group.IsAnyReferenceLink)
				group = group.SlaveGroup;

			if (!group.OneToOneParameters.Contains(parameter))
			{
				if (throwOnError)
					throw new ArgumentException(string.Format(SelroLia.DOCs.Resources.Strings.Messages.ParameterNotFoundInReference, parameter.Name, group));
				return false;
			}

			// A parameter from a one-to-one table of another group first adds that group's item,
			// and the parameter is then looked up under it.
			if (parameter.Group != group)
			{

				GroupPathItem group_item =
					CurrentItem.FindChildItem<GroupPathItem>(parameter.Group,
						items => items.FirstOrDefault(i => i.Group == parameter.Group)) ??
						throw new InvalidOperationException(parameter.Group.Name);

				Items.Add(group_item);
			}
			else if (parameter.IsSystem)
			{
				// The parent system parameter maps to a parent object item, and only for a
				// reference with a hierarchy or a hierarchy table; it returns early without a
				// parameter item.
				if (parameter.SystemType == SystemParameterType.Parent)
				{
					if (group.IsReference && group.HasHierarchy || group.IsHierarchyTable)
					{
						Items.Add(new ParentObjectPathItem((GroupPathItem)CurrentItem));
						return true;
					}

					if (throwOnError)
					{
						throw new ArgumentException();
					}
					return false;
				}
				// Other system parameters sit under the system parameters node, which is added
				// first.
				var systemParametersPathItem = CurrentItem.FindChildItem<SystemParametersPathItem>(
					PathItemType.SystemParameters) ??
					throw new InvalidOperationException(PathItemType.SystemParameters.EnumToString());
				Items.Add(systemParametersPathItem);
			}
			var parameterPathItem = CurrentItem.FindChildItem<ParameterPathItem>(parameter,
				items => items.FirstOrDefault(i => i.Parameter == parameter));
			if (parameterPathItem == null)
			{
				if (throwOnError)
					throw new ArgumentException();
				return false;
			}

			Items.Add(parameterPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="SignaturePathItem"/> - "Подписи"
		/// </summary>
		public void AddSignature()
		{
			AddSignature(true);
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="SignaturePathItem"/> - "Подписи"
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddSignature(bool throwOnError)
		{
			if (!(CurrentItem is GroupPathItem groupItem))
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			ParameterGroup group = groupItem.Group;
			if (group.IsLinkGroup)
				group = group.SlaveGroup;
			if (!group.SupportsSignature)
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			var signaturePathItem = CurrentItem.FindChildItem<SignaturePathItem>(PathItemType.Signature) ??
				throw new InvalidOperationException(PathItemType.Signature.EnumToString());
			Items.Add(signaturePathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="SignaturePathItem"/> - "Подписи определённого вида"
		/// </summary>
		/// <param name="type">Тип подписи</param>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		public bool AddSignature(Signatures.SignatureType type, bool throwOnError = true)
		{
			if (type == null)
			{
				if (throwOnError)
					throw new ArgumentNullException(nameof(type));
				return false;
			}
			// If the path is not yet at the signature node it is added first; a failure there with
			// throwOnError false returns false. After the types node is added, a missing type
			// still returns false but leaves the added items in place.
			if (CurrentItem.Type != PathItemType.Signature && !AddSignature(throwOnError))
				return false;
			var signatureTypesItem = CurrentItem.FindChildItem<SignatureTypesItem>(PathItemType.SignatureTypes) ??
				throw new InvalidOperationException(PathItemType.SignatureTypes.EnumToString());
			Items.Add(signatureTypesItem);
			var signatureTypeItem = CurrentItem.FindChildItem<SignatureTypeItem>(type.Id,
				items => items.FirstOrDefault(i => i.SignatureType.Id == type.Id));
			if (signatureTypeItem == null)
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			Items.Add(signatureTypeItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="SignatureParameterItem"/>
		/// </summary>
		/// <param name="parameter">Тип параметра подписи</param>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddSignatureParameter(Signatures.SignatureParameter parameter, bool throwOnError = true)
		{
			if (CurrentItem.Type != PathItemType.Signature && CurrentItem.Type != PathItemType.SignatureType)
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			var signatureParameterItem = CurrentItem.FindChildItem<SignatureParameterItem>(parameter,
				items => items.FirstOrDefault(i => i.Parameter == parameter));
			if (signatureParameterItem == null)
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			Items.Add(signatureParameterItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="FilePreviewImagePathItem"/> - "Предварительный просмотр объекта"
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddFilePreviewImage(int pageIndex, bool throwOnError)
		{
			if (!(CurrentItem is GroupPathItem groupItem))
			{
				if (throwOnError)
					throw new InvalidOperationException(nameof(groupItem));
				return false;
			}
			ParameterGroup group = groupItem.Group;
			if (group.IsLinkGroup)
				group = group.SlaveGroup;
			var filePreviewPathItem = CurrentItem.FindChildItem<FilePreviewImagePathItem>(PathItemType.FilePreviewImage) ??
				throw new InvalidOperationException(PathItemType.FilePreviewImage.EnumToString());
			// The page index is set on the item returned by FindChildItem, so it is whatever that
			// child item holds.
			filePreviewPathItem.PageIndex = pageIndex;
			Items.Add(filePreviewPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="FileContentPathItem"/> - "Содержимое файла"
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddFileContent(bool throwOnError = true)
		{
			if (!(CurrentItem is GroupPathItem groupItem))
			{
				if (throwOnError)
					throw new InvalidOperationException(nameof(groupItem));
				return false;
			}
			ParameterGroup group = groupItem.Group;
			if (group.IsLinkGroup)
				group = group.SlaveGroup;
			var fileContentPathItem = CurrentItem.FindChildItem<FileContentPathItem>(PathItemType.FileContent) ??
				throw new InvalidOperationException(PathItemType.FileContent.EnumToString());
			Items.Add(fileContentPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="NomenclatureObjectPathItem"/> - "Объект ЭС"
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		[Obsolete()]
		public bool AddNomenclatureObject(bool throwOnError = true)
		{
			if (!(CurrentItem is GroupPathItem groupItem))
			{
				if (throwOnError)
					throw new InvalidOperationException(nameof(groupItem));
				return false;
			}
			ParameterGroup group = groupItem.Group;
			if (group.IsLinkGroup)
				group = group.SlaveGroup;
			var nomenclatureObjectPathItem = CurrentItem.FindChildItem<NomenclatureObjectPathItem>(PathItemType.NomenclatureObject);
			if (nomenclatureObjectPathItem == null)
			{
				if (throwOnError)
					throw new InvalidOperationException(PathItemType.NomenclatureObject.EnumToString());
				return false;
			}
			Items.Add(nomenclatureObjectPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="LinkedObjectPathItem"/> - "Объект ЭС"
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		[Obsolete()]
		public bool AddLinkedObject(bool throwOnError = true)
		{
			if (!(CurrentItem is GroupPathItem groupItem))
			{
				if (throwOnError)
					throw new InvalidOperationException(nameof(groupItem));
				return false;
			}
			ParameterGroup group = groupItem.Group;
			if (group.IsLinkGroup)
				group = group.SlaveGroup;

			if (group.Guid != SystemParameterGroups.Nomenclature)
			{
				if (throwOnError)
					throw new InvalidOperationException(group.Name);
				return false;
			}

			var linkedObjectPathItem = CurrentItem.FindChildItem<LinkedObjectPathItem>(PathItemType.LinkedObject) ??
				throw new InvalidOperationException(PathItemType.LinkedObject.EnumToString());
			Items.Add(linkedObjectPathItem);
			return true;
		}

		/// <summary>
		/// Добавить доступ к объекту 1:N
		/// </summary>
		/// <param name="throwOnError">Признак необходимости выбросить исключение</param>
		/// <returns>Успешность добавлении. Если <paramref name="throwOnError"/> установлен в <c>True</c>, в результат всегда содержит <c>True</c></returns>
		public bool AddMasterObject(bool throwOnError = true)
		{
			if (!(CurrentItem is GroupPathItem groupItem))
			{
				if (throwOnError)
					throw new InvalidOperationException(nameof(groupItem));
				return false;
			}
			if (groupItem.Group.IsTableOneToMany == false)
			{
				if (throwOnError)
					throw new InvalidOperationException(groupItem.Group.Type.Name);
				return false;
			}
			var masterObjectPathItem = CurrentItem.FindChildItem<MasterObjectPathItem>(PathItemType.MasterObject) ??
				throw new InvalidOperationException(PathItemType.MasterObject.EnumToString());
			Items.Add(masterObjectPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="ParentObjectPathItem"/> - "Родительский объект"
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddParentObject(bool throwOnError = true)
		{
			if (!(CurrentItem is GroupPathItem))
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			var parentObjectPathItem = CurrentItem.FindChildItem<ParentObjectPathItem>(PathItemType.ParentObject) ??
				throw new InvalidOperationException(PathItemType.ParentObject.EnumToString());
			Items.Add(parentObjectPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="RootObjectPathItem"/> - "{Name} маски"
		/// </summary>
		/// <param name="thrownOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddRootObject(bool thrownOnError = true)
		{
			if (!(CurrentItem is GroupPathItem))
			{
				if (thrownOnError)
					throw new InvalidOperationException();
				return false;
			}
			var rootObjectPathItem = CurrentItem.FindChildItem<RootObjectPathItem>(PathItemType.RootObject) ??
				throw new InvalidOperationException(PathItemType.RootObject.EnumToString());
			Items.Add(rootObjectPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="ObjectStagesPathItem"/> - "Быстрые стадии объекта"
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddObjectStages(bool throwOnError = true)
		{
			if (!(CurrentItem is GroupPathItem))
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			var objectStagesPathItem = CurrentItem.FindChildItem<ObjectStagesPathItem>(PathItemType.ObjectStages) ??
				throw new InvalidOperationException(PathItemType.ObjectStages.EnumToString());
			Items.Add(objectStagesPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="ObjectStageParameterPathItem"/>
		/// </summary>
		/// <param name="parameter">Тип параметра</param>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddObjectStageParameter(Stages.ObjectStageParameter parameter, bool throwOnError = true)
		{
			if (!(CurrentItem is ObjectStagesPathItem))
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			var objectStageParameterPathItem = CurrentItem.FindChildItem<ObjectStageParameterPathItem>(parameter,
				items => items.FirstOrDefault(x => x.Parameter == parameter)) ??
				throw new InvalidOperationException(parameter.EnumToString());
			Items.Add(objectStageParameterPathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="ObjectInstancePathItem"/>
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddObjectInstancePathItem(bool throwOnError)
		{
			var objectInstancePathItem = CurrentItem.FindChildItem<ObjectInstancePathItem>(PathItemType.ObjectInstance);
			if (objectInstancePathItem == null)
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			Items.Add(objectInstancePathItem);
			return true;
		}
		/// <summary>
		/// Добавляет элемент типа <see cref="CharacteristicsTypesPathItem"/> - "Характеристики"
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddCharacteristics(bool throwOnError)
		{
			if (!(CurrentItem is GroupPathItem groupItem))
			{
				if (throwOnError)
					throw new InvalidOperationException();
				return false;
			}
			var item = new CharacteristicsTypesPathItem(groupItem);
			// A characteristics node with no types is not added, but the method still returns
			// true.
			if (item.Items.Count > 0)
			{
				Items.Add(item);
			}
			return true;
		}
		/// <summary>
		/// Добавляет цепочку элементов "Название" - (<see cref="SystemParametersPathItem"/> и <see cref="NamePathItem"/>)
		/// </summary>
		/// <param name="throwOnError">Флаг, определяющий действия при неизвестной ошибке</param>
		/// <returns>В случае успешного добавления возвращает <c>true</c>, в противном возвращает <c>false</c></returns>
		public bool AddNamePathItem(bool throwOnError)
		{
			if (!(CurrentItem is GroupPathItem))
			{
				if (throwOnError)
					throw new InvalidOperationException("groupItem");
				return false;
			}

			var systemParametersPathItem = CurrentItem.FindChildItem<SystemParametersPathItem>(
				PathItemType.SystemParameters) ??
				throw new InvalidOperationException(PathItemType.SystemParameters.EnumToString());
			Items.Add(systemParametersPathItem);
			var namePathItem = CurrentItem.FindChildItem<NamePathItem>(PathItemType.Name) ??
				throw new InvalidOperationException(PathItemType.Name.EnumToString());
			Items.Add(namePathItem);
			return true;
		}

		/// <summary>
		/// Удаляет последний элемент из пути
		/// </summary>
		public void RemoveLast()
		{
			// The root cannot be removed; the path always keeps at least one item.
			if (Items.Count > 1)
			{
				Items.RemoveAt(Items.Count - 1);
				return;
			}
			throw new InvalidOperationException();
		}
		/// <summary>
		/// Удаляет указанное количество элементов начиная с указанного элемента
		/// </summary>
		/// <param name="index">Позиция начала удаления элементов</param>
		/// <param name="count">Количество удаляемых элементов</param>
		public void RemoveRange(int index, int count)
		{
			// Accepts only a non-empty range that lies wholly inside the list, e.g. Count 5 allows
			// index 3 with count 2, not count 3. Index 0 is allowed here, which removes the root.
			if (index > -1 && Items.Count > index && count > 0 && Items.Count >= count + index)
			{
				Items.RemoveRange(index, count);
				return;
			}
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Помещает путь к определённому элементу в данный путь
		/// </summary>
		/// <param name="item">Элемент пути</param>
		public void SetPathToItem(PathItem item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			if (item.Path != this)
				throw new ArgumentException();

			var list = new LinkedList<PathItem>();
			// Walks parent links up to the root so the list runs from the root to the item.
			for (; item != null; item = item.Parent)
				list.AddFirst(item);
			Items = new List<PathItem>(list);
		}
		/// <summary>
		/// Создаёт путь к определённому элементу на его основе
		/// </summary>
		/// <param name="item">Элемент пути</param>
		/// <returns>Новый путь</returns>
		public ReferencePath CreatePathToItem(PathItem item)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));
			if (item.Path != this)
				throw new ArgumentException();

			var list = new LinkedList<PathItem>();
			for (; item != null; item = item.Parent)
				list.AddFirst(item);

			// Unlike SetPathToItem, this rebuilds the chain in a new path, re-finding each item
			// under the new path's current item.
			var path = new ReferencePath(MasterGroup);
			foreach (PathItem pathItem in list.Skip(1))
				path.Add(pathItem.FindCopyInParent(path.CurrentItem));
			return path;
		}

		

		/// <summary>
		/// Возвращает подпуть, который начинается с первого упоминания переданной группы
		/// </summary>
		/// <param name="group">Группа</param>
		/// <returns>Новый путь</returns>
		public ReferencePath GetSubpath(ParameterGroup group)
		{
			// Only a reference or one-to-many table can start a subpath; otherwise, or when the
			// group is not in the path, null is returned.
			if (group == null || (!group.IsReference && !group.IsTableOneToMany))
				return null;

			ReferencePath subpath = null;
			for (int i = 0; i < Items.Count; i++)
			{
				if (null == subpath)
				{
					// Matched by Id, not by reference; the first match starts the subpath and all
					// later items are re-found under it.
					if (Items[i] is GroupPathItem pathItem && pathItem.Group.Id == group.Id)
						subpath = new ReferencePath(group);
				}
				else
				{
					subpath.Items.Add(Items[i].FindCopyInParent(subpath.CurrentItem));
				}
			}
			return subpath;
		}

		/// <summary>
		/// Создает относительный путь относительно переданного пути
		/// </summary>
		/// <param name="initialPath">Начальный путь</param>
		/// <param name="throwOnError">Флаг, определяющий действия при неопределённой ошибке</param>
		public ReferencePath GetRelativePath(ReferencePath initialPath, bool throwOnError = false)
		{
			try
			{
				if (initialPath == null)
				{
					if (throwOnError) throw new ArgumentNullException(nameof(initialPath));
					return null;
				}
				// The initial path must be a strict prefix, with at least one item left to carry
				// over.
				if (initialPath.Count >= Items.Count)
				{
					if (throwOnError) throw new ArgumentOutOfRangeException("initialPath");
					return null;
				}
				if (!(initialPath.CurrentItem is GroupPathItem groupPathItem))
				{
					if (throwOnError) throw new ArgumentNullException("initialPath");
					return null;
				}

				for (int i = 0; i < initialPath.Count; i++)
				{
					if (!Items[i].Equals(initialPath[i]))
					{
						if (throwOnError)
							throw new ArgumentException("initialPath");
						return null;
					}
				}

				// A relative path rooted at a link continues from the link's slave group.
				ParameterGroup group = groupPathItem.Group.IsLinkGroup ? groupPathItem.Group.SlaveGroup : groupPathItem.Group;
				var path = new ReferencePath(group);

				for (int i = initialPath.Count; i < Items.Count; i++)
				{
					path.Items.Add(Items[i].FindCopyInParent(path.CurrentItem));
				}
				return path;
			}
			catch
			{
				if (throwOnError)
					throw;
			}
			return null;
		}
		/// <summary>
		/// Если в пути есть элементы типа один ко многим, то возвращает <c>true</c>
		/// </summary>
		/// <returns>Признак наличия элементов типа один ко многим</returns>
		public bool IsOneToMany()
		{
			// The root is skipped; only items after it count.
			for (int i = 1; i < Items.Count; i++)
			{
				if (Items[i].IsOneToMany())
					return true;
			}
			return false;
		}
		/// <summary>
		/// Проверяет, содержится ли данный путь в заданных методах загрузки
		/// </summary>
		/// <param name="loadSettings">Методы загрузки</param>
		/// <returns>содержится ли данный путь в заданных методах загрузки</returns>
		public bool ContainsInLoadSettings(LoadSettings loadSettings)
		{
			LoadSettings loadSet = loadSettings;
			if (Items.Count == 0)
				return true;

			int firstItemIndex = 0;
			// The root is skipped when it matches the settings' master group. A null next level
			// stops the walk and the path counts as contained.
			if (Items[0] is GroupPathItem item && item.Group == loadSettings.MasterGroup)
				firstItemIndex = 1;
			foreach (PathItem pathItem in Items.Skip(firstItemIndex))
			{
				if (!pathItem.ContainsInLoadSettings(loadSet, out var nextLoadSettings))
					return false;
				if (nextLoadSettings == null)
					break;
				loadSet = nextLoadSettings;
			}
			return true;
		}
		/// <summary>
		/// Добавляет путь к заданным методам загрузки
		/// </summary>
		/// <param name="loadSettings">Методы загрузки</param>
		/// <returns>возвращает последни метод в пути</returns>
		public LoadSettings AddToLoadSettings(LoadSettings loadSettings)
		{
			LoadSettings loadSet = loadSettings;
			if (Items.Count == 0)
				return loadSet;
			int firstItemIndex = 0;
			if (Items[0] is GroupPathItem item && item.Group == loadSettings.MasterGroup)
				firstItemIndex = 1;

			foreach (PathItem pathItem in Items.Skip(firstItemIndex))
			{
				// Each item returns the settings level for the next item; null ends the walk, and
				// the last level reached is returned.
				LoadSettings nextLoadSettings = pathItem.AddToLoadSettings(loadSet);
				if (nextLoadSettings == null)
					break;
				loadSet = nextLoadSettings;
			}
			return loadSet;
		}
		/// <summary>
		/// Возвращает строковое представление пути
		/// </summary>
		/// <returns>Строковое представление пути</returns>
		public override string ToString()
		{
			return Serialize(ObjectSerializationMode.Name);
		}

		/// <summary>
		/// Сериализует путь в строку с корневым элементом и по уникальным идентификаторам, так что
		/// <see cref="TryParse(string, ServerConnection, out ReferencePath)"/> читает его снова
		/// </summary>
		/// <returns>Строковое представление пути</returns>
		public string Serialize()
		{
			return Serialize(ObjectSerializationMode.Guid, true);
		}

		/// <summary>
		/// Сериализует путь в строку по заданным правилам
		/// </summary>
		/// <param name="mode">Правило сериализации</param>
		/// <param name="includeRootItem">Включать корневой элемент</param>
		/// <returns>Строковое представление пути</returns>
		public virtual string Serialize(ObjectSerializationMode mode, bool includeRootItem = false)
		{
			StringBuilder stringBuilder = new StringBuilder();
			// The root is left out by default. Non-serializable items are skipped, but a separator
			// is still appended after the item before them, so a string can end with a separator.
			for (int i = !includeRootItem ? 1 : 0; i < Items.Count; i++)
			{
				PathItem pathItem = Items[i];
				if (pathItem.Serializable)
				{
					stringBuilder.Append('[');
					stringBuilder.Append(pathItem.Serialize(mode));
					stringBuilder.Append(']');
					if (i < Items.Count - 1)
						stringBuilder.Append(pathItem.UseLinkSeparator ? "->" : ".");
				}
			}
			return stringBuilder.ToString();
		}
		/// <summary>
		/// Создает параметр для запроса данных
		/// </summary>
		/// <returns>Созданный параметр для запроса данных</returns>
		internal Data.Search.SearchField CreateSearchField()
		{
			// Any all-children or all-parents item makes the query recursive.
			if (this.Any((x) => x is AllChildObjectsPathItem || x is AllParentObjectsPathItem))
				return CreateSearchField<Data.Search.RecursiveSearchField>();
			return CreateSearchField<Data.Search.SearchField>();
		}
		/// <summary>
		/// Создает параметр для запроса данных
		/// </summary>
		internal T CreateSearchField<T>()
					where T : Data.Search.SearchField, new()
		{
			T field = new T()
			{
				PathToParameter = new List<int>()
			};
			foreach (PathItem pathItem in Items)
				pathItem.AddToSearchField(field);
			return field;
		}
		/// <summary>
		/// Сравнивает два пути
		/// </summary>
		/// <param name="other">Другой путь</param>
		/// <returns>совпадают ли два пути</returns>
		public bool IsSame(ReferencePath other)
		{
			if (other == null)
				return false;
			// Comparing current items first gives a cheap early exit before the item-by-item loop.
			if (MasterGroup != other.MasterGroup || this.Count != other.Count || !CurrentItem.IsSame(other.CurrentItem))
				return false;
			for (int i = 0; i < this.Count; i++)
				if (!this[i].IsSame(other[i]))
					return false;
			return true;
		}
		/// <summary>
		/// Определяет, равен ли переданный объект данному пути
		/// </summary>
		/// <param name="obj">Объект для сравнения</param>
		/// <returns>равны ли пути</returns>
		public override bool Equals(object obj)
		{
			var other = obj as ReferencePath;
			if (other == null)
				return false;
			if (MasterGroup != other.MasterGroup || this.Count != other.Count || !object.Equals(CurrentItem, other.CurrentItem))
				return false;
			for (int i = 0; i < this.Count; i++)
				if (!object.Equals(this[i], other[i]))
					return false;
			return true;
		}
		/// <summary>
		/// Возвращает хеш-код пути
		/// </summary>
		/// <returns>Хеш-код</returns>
		public override int GetHashCode()
		{
			// Uses Guid serialization including the root, so paths that serialize to the same
			// string get the same hash.
			return Serialize(ObjectSerializationMode.Guid, true).GetHashCode();
		}
	}
}

namespace SelroLia.DOCs.Model.Search.Path
{
	/// <summary>
	/// Путь по объектным моделям
	/// </summary>
	public partial class ReferencePath : IList<PathItem>, ICloneable
	{
		#region Реализация методов интерфейса IList<PathItem>

		/// <summary>
		/// Определяет индекс указанного элемента
		/// </summary>
		/// <param name="item">Элемент, индекс которого необходимо определить</param>
		/// <returns>Индекс указанного элемента</returns>
		public int IndexOf(PathItem item)
		{
			return this.Items.IndexOf(item);
		}
		/// <summary>
		/// Вставляет элемент в указанную позицию
		/// </summary>
		/// <param name="index">
		/// Индекс (начинается с нуля), с которого необходимо вставить элемент
		/// </param>
		/// <param name="item">Элемент, который необходимо вставить</param>
		/// <exception cref="NotSupportedException">Для данного типа элемент нельзя вставлять в указанную позицию</exception>
		void IList<PathItem>.Insert(int index, PathItem item)
		{
			// Insertion through the interface is blocked because each item must be found as a
			// child of the item before it; AddGroupAt covers groups.
			throw new NotSupportedException();
		}
		/// <summary>
		/// Удаляет элемент, находящийся с указанной позиции
		/// </summary>
		/// <param name="index">
		/// Индекс (начиная с нуля), с которого необходимо удалить элемент
		/// </param>
		/// <exception cref="NotSupportedException">Для данного типа элемент нельзя вставлять в указанную позицию</exception>
		void IList<PathItem>.RemoveAt(int index)
		{
			throw new NotSupportedException();
		}
		/// <summary>
		/// Определяет элемент коллекции, находящийся с указанной позиции
		/// </summary>
		/// <param name="index">
		/// Индекс (начиная с нуля) получаемого или устанавливаемого элемента
		/// </param>
		public PathItem this[int index]
		{
			get
			{
				return this.Items[index];
			}
			set
			{
				throw new NotSupportedException();
			}
		}

		#endregion

		#region Реализация методов интерфейса ICollection<PathItem>

		/// <summary>
		/// Производит добавление указанного элемента в конец пути
		/// </summary>
		/// <param name="item">Элемент пути, который необходимо добавить</param>
		/// <exception cref="InvalidOperationException">В коллекции нет указанного элемента</exception>
		public void Add(PathItem item)
		{
			// The item is re-found among the current item's children, so an item from another path
			// can be passed; the stored item belongs to this path.
			PathItem chielItem = this.CurrentItem.FindChildItem(item) ?? throw new InvalidOperationException(item.Name);
			this.Items.Add(chielItem);
		}
		public bool TryAdd(PathItem item)
		{
			PathItem chielItem = this.CurrentItem.FindChildItem(item);
			if(chielItem == null)
				return false;

			this.Items.Add(chielItem);
			return true;
		}
		
		/// <summary>
		/// Удаляет все элементы коллекции
		/// </summary>
		public void Clear()
		{
			// Keeps only the root and reloads its children so new items are found again from the
			// root.
			this.Items.RemoveRange(1, this.Items.Count - 1);
			this.Items[0].ReloadItems();
		}
		/// <summary>
		/// <para>Определяет, содержит ли коллекция указанный элемент</para>
		/// </summary>
		/// <param name="item">Элемент, который требуется проверить</param>
		/// <returns>
		/// <c>true</c> если <paramref name="item"/> найден в коллекции; в противном случае <c>false</c>
		/// </returns>
		public bool Contains(PathItem item)
		{
			return this.Items.Contains(item);
		}
		/// <summary>
		/// Копирует элементы коллекции в массив, начиная с указанного индекса массива
		/// </summary>
		/// <param name="array">
		/// Одномерный массив, в который копируются элементы из коллекции. Массив должен иметь индексацию,
		/// начинающуюся с нуля
		/// </param>
		/// <param name="arrayIndex">
		/// Отсчитываемый от нуля индекс в <paramref name="array"/>, по которому начинается копирование
		/// </param>
		public void CopyTo(PathItem[] array, int arrayIndex)
		{
			this.Items.CopyTo(array, arrayIndex);
		}
		/// <summary>
		/// Возвращает количество элементов пути
		/// </summary>
		public int Count
		{
			get
			{
				return this.Items.Count;
			}
		}
		/// <summary>
		/// Определяет, является ли коллекция доступной только для чтения
		/// </summary>
		bool ICollection<PathItem>.IsReadOnly
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// Удаляет первое вхождение указанного объекта из коллекции
		/// </summary>
		/// <param name="item">Удаляемый из коллекции объект</param>
		/// <exception cref="NotSupportedException">Для данного типа нельзя выполнить удаление элемента</exception>
		bool ICollection<PathItem>.Remove(PathItem item)
		{
			throw new NotSupportedException();
		}

		#endregion

		#region Реализация методов интерфейса IEnumerable<PathItem>

		/// <summary>
		/// Возвращает перечислитель, осуществляющий итерацию по коллекции
		/// </summary>
		/// <returns>Перечислитель, с помощью которого можно выполнить итерацию по коллекции</returns>
		public IEnumerator<PathItem> GetEnumerator()
		{
			return this.Items.GetEnumerator();
		}

		#endregion

		#region Реализация методов интерфейса IEnumerable

		/// <summary>
		/// Возвращает перечислитель, осуществляющий итерацию по коллекции
		/// </summary>
		/// <returns>Перечислитель, с помощью которого можно выполнить итерацию по коллекции</returns>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		#endregion

		#region Реализация методов интерфейса ICloneable

		/// <summary>
		/// Создает новый объект, являющийся копией текущего экземпляра класса <see cref="ReferencePath"/>
		/// </summary>
		/// <returns>Новый объект, являющийся копией этого экземпляра</returns>
		public virtual ReferencePath Clone()
		{
			return new ReferencePath(this);
		}
		/// <summary>
		/// Создает новый объект, являющийся копией текущего экземпляра класса <see cref="ReferencePath"/>
		/// </summary>
		/// <returns>Новый объект, являющийся копией этого экземпляра</returns>
		object ICloneable.Clone()
		{
			return this.Clone();
		}

		#endregion
	}
}

namespace SelroLia.DOCs.Model.Search.Path
{
	/// <summary>
	/// Путь по объектным моделям
	/// </summary>
	public partial class ReferencePath : IList<PathItem>, ICloneable
	{
		#region Создание объекта из строки


		#region Вспомогательный класс

		/// <summary>
		/// Splits a serialized path into item names. "." and "-&gt;" separate items; text inside
		/// single brackets is taken literally, so separators inside "[...]" do not split. For
		/// "[A.B]-&gt;[C]" it yields "A.B" and then "C".
		/// </summary>
		private class PathParser : IEnumerator<string>, IDisposable
		{
			private readonly string _path;
			private readonly StringBuilder _itemName = new StringBuilder();
			private int _index;

			public PathParser(string path)
			{
				_path = path;
			}


			public bool IsEndOfPath { get; private set; }

			/// <summary>
			/// Returns everything after the current position as one raw tail, dropping one leading
			/// "." or "-&gt;", and ends enumeration.
			/// </summary>
			public string MoveToEnd()
			{
				IsEndOfPath = true;

				if (_index >= _path.Length)
					return string.Empty;

				char c = _path[_index];
				if (c == '-')
				{
					if (_index + 1 < _path.Length && _path[_index + 1] == '>')
						_index += 2;
				}
				else if (c == '.')
					_index++;

				return _path.Substring(_index);
			}

			public string Current
			{
				get
				{
					return _itemName.ToString();
				}
			}

			public void Dispose()
			{

			}

			object IEnumerator.Current
			{
				get
				{
					return Current;
				}
			}

			public bool MoveNext()
			{
				if (IsEndOfPath)
					return false;

				_itemName.Clear();
				// Set before scanning so that running off the end of the string marks the last
				// item; a separator found below clears it again.
				IsEndOfPath = true;
				for (; _index < _path.Length; _index++)
				{
					char ch = _path[_index];
					if (ch == '.')
					{
						_index++;
						IsEndOfPath = false;
						return true;
					}
					if (ch == '-' && _index + 1 < _path.Length && _path[_index + 1] == '>')
					{
						_index += 2;
						IsEndOfPath = false;
						return true;
					}
					// "[[" is not treated as an opening bracket, so the bracket character is kept
					// in the name as an ordinary character.
					if (ch == '[' && _index + 1 < _path.Length && _path[_index + 1] != '[')
					{
						int endSquareBracketIndex = _path.IndexOf(']', _index);
						// IndexOf returns -1 when there is no closing bracket; the "[" is then
						// appended as a plain character.
						if (endSquareBracketIndex >= _index)
						{
							_itemName.Append(_path.Substring(_index + 1, endSquareBracketIndex - _index - 1));
							// The loop increment moves past the "]" on the next iteration.
							_index = endSquareBracketIndex;
							continue;
						}
					}
					_itemName.Append(_path[_index]);
				}
				// An empty trailing segment, as after a final separator, returns false, but
				// IsEndOfPath stays true so the parse still counts as complete.
				return _itemName.Length > 0;
			}

			void IEnumerator.Reset()
			{
				throw new NotSupportedException();
			}
		}

		#endregion



		#endregion
	}
}

namespace SelroLia.DOCs.Model.Search.Path
{
	/// <summary>
	/// Путь по объектным моделям
	/// </summary>
	public partial class ReferencePath : IList<PathItem>, ICloneable
	{
		#region Создание объекта из строки

		/// <summary>
		/// Создает объект класса <see cref="ReferencePath"/> из строковой переменной
		/// </summary>
		/// <param name="str">Строка, которую необходимо разобрать</param>
		/// <param name="connection">Подключение</param>
		/// <returns>Новый объект класса <see cref="ReferencePath"/></returns>
		/// <exception cref="ArgumentNullException">
		/// Параметр <paramref name="str"/> или <paramref name="connection"/> имеет значение null
		/// </exception>
		public static ReferencePath Parse(string str, ServerConnection connection)
		{
			if (connection == null)
				throw new ArgumentNullException(nameof(connection));
			Parse(str, connection, null, out var path, true);
			return path;
		}
		/// <summary>
		/// Создает объект класса <see cref="ReferencePath"/> из строковой переменной
		/// </summary>
		/// <param name="str">Строка, которую необходимо разобрать</param>
		/// <param name="connection">Подключение</param>
		/// <param name="path">Результирующий путь</param>
		/// <returns><c>true</c>, если парсинг прошёл успешно, в противном случае <c>false</c></returns>
		public static bool TryParse(string str, ServerConnection connection, out ReferencePath path)
		{
			if (connection == null)
			{
				path = null;
				return false;
			}
			return Parse(str, connection, null, out path, false);
		}
		/// <summary>
		/// Создает объект класса <see cref="ReferencePath"/> из строковой переменной
		/// </summary>
		/// <param name="str">Строка, которую необходимо разобрать</param>
		/// <param name="masterGroup">Корневая группа</param>
		/// <returns>Новый объект класса <see cref="ReferencePath"/></returns>
		/// <exception cref="ArgumentNullException">Параметр <paramref name="masterGroup"/> имеет значение null</exception>
		public static ReferencePath Parse(string str, ParameterGroup masterGroup)
		{
			if (masterGroup == null)
				throw new ArgumentNullException(nameof(masterGroup));
			Parse(str, masterGroup.Connection, masterGroup, out var path, true);
			return path;
		}
		/// <summary>
		/// Создает объект класса <see cref="ReferencePath"/> из строковой переменной
		/// </summary>
		/// <param name="str">Строка, которую необходимо разобрать</param>
		/// <param name="masterGroup">Корневая группа</param>
		/// <param name="path">Результирующий путь</param>
		/// <returns><c>true</c>, если парсинг прошёл успешно, в противном случае <c>false</c></returns>
		public static bool TryParse(string str, ParameterGroup masterGroup,
			out ReferencePath path)
		{
			if (masterGroup == null)
			{
				path = null;
				return false;
			}
			return Parse(str, masterGroup.Connection, masterGroup, out path, false);
		}
		/// <summary>
		/// Runs the parse once; if it fails and the string starts with the characteristic objects
		/// group, parses again treating that first segment as the root name.
		/// </summary>
		internal static bool Parse(string str, ServerConnection connection, ParameterGroup masterGroup,
			out ReferencePath path, bool throwOnError)
		{
			if (ParseCore(str, connection, masterGroup, out path, false, out bool hasCharacteristicAtStart, false))
			{
				return true;
			}

			if (!hasCharacteristicAtStart)
			{
				// если в начале нет 'Характеристики', повторять разбор нет смысла
				if (throwOnError)
					ParseCore(str, connection, masterGroup, out path, true, out _, false);
				return false;
			}
			// пробуем еще раз, но на этот раз игнорируем наличие 'Характеристики' в начале
			return ParseCore(str, connection, masterGroup, out path, throwOnError, out _, true);
		}
		/// <summary>
		/// Parses one path string. Without a master group the first segment names the reference,
		/// looked up in the catalog; with one, a first segment equal to the master group's
		/// serialized name is skipped. The result is true only when the parser consumed the whole
		/// string; stopping early on a segment that cannot be placed gives false or
		/// ArgumentException.
		/// </summary>
		private static bool ParseCore(string str, ServerConnection connection, ParameterGroup masterGroup,
			out ReferencePath path, bool throwOnError, out bool hasCharacteristicAtStart, bool ignoreCharacteristicAtStart)
		{
			path = masterGroup == null ? null : new ReferencePath(masterGroup);
			hasCharacteristicAtStart = false;
			if (null == str)
			{
				if (throwOnError)
					throw new ArgumentNullException(nameof(str));
				return false;
			}
			// An empty string means the root itself and is valid only when the root is already
			// known; without a master group there is nothing to resolve.
			if (str.Length == 0)
			{
				if (masterGroup != null)
					return true;
				if (throwOnError)
					throw new ArgumentNullException("masterGroup");
				return false;
			}
			using (ReferencePath.PathParser parser = new ReferencePath.PathParser(str))
			{
				bool isFirstItem = true;
				while (parser.MoveNext())
				{
					if (isFirstItem)
					{
						isFirstItem = false;
						// Noted only on the first segment so that Parse can retry when the string
						// starts with the characteristic objects group.
						hasCharacteristicAtStart = parser.Current == SystemParameterGroups.CharacteristicObjects.ToString();
						if (null == masterGroup)
						{
							ReferenceInfo reference = connection.ReferenceCatalog.Find(parser.Current);
							if (reference == null)
							{
								if (throwOnError)
									throw new ArgumentException(
										string.Format(SelroLia.DOCs.Resources.Strings.Messages.ReferenceNotFoundException,
										parser.Current), "masterGroup");
								return false;
							}
							masterGroup = reference.Description;
							path = new ReferencePath(masterGroup);
							continue;
						}
						// A leading characteristic objects name is not skipped on the first pass,
						// so it is resolved as a child item; on the retry it is treated as the
						// root name.
						if (masterGroup.EqualsSerializedName(parser.Current) &&
							(masterGroup.Guid != SystemParameterGroups.CharacteristicObjects || ignoreCharacteristicAtStart))
							continue;
					}
					// The any-linked-object segment under the nomenclature group swallows the rest
					// of the string via MoveToEnd, so nothing after it is parsed as separate
					// items.
					if (parser.Current == AnyLinkedObjectItem.DefaultName)
					{
						// A non-group current item cannot hold this segment, so the parse ends as a
						// failure rather than a partial path.
						if (!(path.CurrentItem is GroupPathItem))
						{
							if (throwOnError)
								throw new ArgumentException();
							return false;
						}
						if (((GroupPathItem)path.CurrentItem).Group.Guid == SelroLia.DOCs.Common.SystemParameterGroups.Nomenclature)
						{
							path.Items.Add(new AnyLinkedObjectItem(path.CurrentItem, parser.MoveToEnd()));
							continue;
						}
						if (path.AddNomenclatureObject(throwOnError))
							continue;
						return false;
					}
					if (!path.CurrentItem.AddItem(parser.Current, throwOnError))
						return false;
				}
				if (parser.IsEndOfPath)
					return true;
				if (throwOnError)
					throw new ArgumentException();
				return false;
			}
		}

		#endregion

		#region Статические вспомогательные методы

		/// <summary>
		/// Создает путь к группе, ссылки которой нужно загрузить перед редактированием
		/// </summary>
		/// <param name="group">Группа</param>
		/// <returns>Путь к группе</returns>
		public static ReferencePath CreateToReferenceGroup(ParameterGroup group)
		{
			if (group == null)
				throw new ArgumentNullException(nameof(group));

			ParameterGroup nextGroup = group;
			List<ParameterGroup> tempList = new List<ParameterGroup>();
			do
			{
				// One-to-one tables are left out, since their parameters are reached through the
				// owning group in AddParameter.
				if (!nextGroup.IsTableOneToOne)
					tempList.Add(nextGroup);
				nextGroup = nextGroup.MasterGroup;
			}
			while (nextGroup != null);

			// The master chain is collected from the group upward, so it is reversed to start from
			// the root.
			tempList.Reverse();

			ReferencePath path = new ReferencePath(tempList[0]);
			foreach (ParameterGroup parameterGroup in tempList.Skip(1))
				path.AddGroup(parameterGroup);

			return path;
		}
		/// <summary>
		/// Создает путь к параметру, ссылочные параметры параметры которой нужно загрузить перед редактированием
		/// </summary>
		/// <param name="parameter">Параметр</param>
		/// <returns>Путь к параметру</returns>
		public static ReferencePath CreateToReferenceGroup(ParameterInfo parameter)
		{
			if (parameter == null)
				throw new ArgumentNullException(nameof(parameter));
			ReferencePath path = CreateToReferenceGroup(parameter.Group);
			path.AddParameter(parameter);
			return path;
		}

		#endregion

	}
}
