/*
 * Models a search-path step that leads from a nomenclature hierarchy link to the structure types
 * attached to it, so that conditions of the form "Structure/Structure type=..." can be built and
 * checked. Instances come from Create, which needs the structure types system group in the
 * parent's reference catalog. Text typed by a user goes through ParseTermValue to become a
 * structure type object, SerializeTermValue turns it back into text, and GetServerTermValue
 * reduces it to a numeric id for the server. On the client, Match and GetValue read the link's
 * StructureTypes collection and hand each element to the next path item when the path goes
 * further.
 */
namespace SelroLia.DOCs.Model.Search.Path
{
	#region Using Directives

	using System;
	using System.Collections.Generic;
	using System.Linq;

	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Data.Search;
	using SelroLia.DOCs.Model.Configuration;
	using SelroLia.DOCs.Model.References;
	using SelroLia.DOCs.Model.References.Nomenclature;
	using SelroLia.DOCs.Model.References.ObjectsInstances;
	using SelroLia.DOCs.Model.Structure;
	using SelroLia.DOCs.References.StructureTypes;
	using SelroLia.DOCs.Resources.Strings;
	using Strings = SelroLia.DOCs.Resources.Strings;

	#endregion

	/// <summary>
	/// Описывает элемент пути поиска по параметру связанной, по типу структуры, номенклатуры.
	/// </summary>
	/// <remarks>
	/// Служит для создания условий поиска вида: "Структура/Тип структуры=...".
	/// </remarks>
	[Obsolete("This class is no longer in use due to changes in the structure types mechanism")]
	public sealed class StructureTypesPathItem : GroupPathItem
	{
		#region Поля

		/// <summary>
		/// Token written by Serialize in every mode except Name, so serialized paths can refer to
		/// this item without the localized display name.
		/// </summary>
		internal const string Id = "$StructureTypes";
		#endregion

		private StructureTypesPathItem(GroupPathItem parent, ParameterGroup parameterGroup)
			: base(parent, parameterGroup)
		{
		}

		internal static StructureTypesPathItem Create(GroupPathItem parent)
		{
			// Returns null when the catalog lacks the structure types group, so callers of Create
			// and Clone must be ready for a null item.
			var reference = parent.Group.Connection.ReferenceCatalog.Find(SystemParameterGroups.StructureTypes);
			if (reference == null)
				return null;

			return new StructureTypesPathItem(parent, reference.Description);
		}

		#region Свойства

		internal static string DefaultName => Strings.Texts.StructureTypesText;

		/// <summary>
		/// Возвращает название типа структуры
		/// </summary>
		/// <value>Название типа структуры</value>
		public override string Name => DefaultName;

		#endregion

		#region Переопределяемые методы

		/// <summary>
		/// Возвращает тип структуры
		/// </summary>
		/// <value>Тип структуры</value>
		public override PathItemType Type => PathItemType.StructureTypes;

		/// <summary>
		/// Возвращает типы поиска, допустимые для данного элемента пути
		/// </summary>
		/// <value>Типы поиска, допустимые для данного элемента пути</value>
		public override SupportSearchTypes SupportSearchType => SupportSearchTypes.Supported;

		/// <summary>
		/// Создает неинициализированную копию данного экземпляра
		/// </summary>
		/// <param name="parent">Родительский элемент пути поиска новой копии</param>
		/// <returns>Неинициализированная копия данного экземпляра</returns>
		protected override PathItem Clone(PathItem parent)
		{
			var pathItem = Create((GroupPathItem)parent);
			this.CopyTo(pathItem);

			return pathItem;
		}

		/// <summary>
		/// Загружает дочерние элементы пути поиска
		/// </summary>
		/// <returns>Загруженные элементы пути поиска</returns>
		protected override List<PathItem> GetItems()
		{
			// Children come in a fixed order: the system parameters item first, then to-one tables
			// sorted by name, then ordinary parameters sorted by their string form.
			var items = new List<PathItem>
			{
				new SystemParametersPathItem(this)
			};

			foreach (var parameterGroup in Group.GetToOneTables().OrderBy(t => t.Name))
			{
				items.Add(new GroupPathItem(this, parameterGroup));
			}

			// System and extended parameters are left out here; system ones are reached through
			// the SystemParametersPathItem added first.
			items.AddRange(Group.Parameters.Where(p => !p.IsSystem && !p.IsExtended).OrderBy(p => p.ToString()).Select(p => new ParameterPathItem(this, p)));

			return items;
		}

		internal override ObjectValue GetValue(int index, PathCalculationSettings settings, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance)
		{
			var linkNomenclature = link as NomenclatureHierarchyLink;
			// A link that is not a nomenclature link, or one with no structure types, gives
			// ObjectValue.Null rather than an empty list.
			if (linkNomenclature == null || linkNomenclature.StructureTypes.Count == 0)
				return ObjectValue.Null;

			return GetValueCollection(index, settings, linkNomenclature.StructureTypes);
		}

		private ObjectValue GetValueCollection(int index, PathCalculationSettings settings, IReadOnlyCollection<StructureTypesReferenceObject> objects)
		{
			var value = new List<ObjectValue>(objects.Count);

			foreach (StructureTypesReferenceObject referenceObject in objects)
			{
				// The link argument is null because each structure type is a plain reference
				// object, not a hierarchy link.
				AddValues(index, settings, value, referenceObject, null);
			}

			return new ListObjectValueCollection(value);
		}

		/// <summary>
		/// Возвращает список доступных условий сравнения параметра
		/// </summary>
		/// <returns>Список доступных условий сравнения параметра</returns>
		protected override List<ComparisonOperator> GetOperators()
		{
			return new List<ComparisonOperator>
			{
				ComparisonOperator.Equal,
				ComparisonOperator.NotEqual,
				ComparisonOperator.IsOneOf,
				ComparisonOperator.IsNotOneOf
			};
		}

		internal override bool IsLoaded(int index, ReferenceObject @object, ComplexHierarchyLink link)
		{
			var nomenclatureLink = link as NomenclatureHierarchyLink;
			// Any other kind of link counts as not loaded.
			return nomenclatureLink != null && nomenclatureLink.StructureTypes.IsLoaded;
		}

		internal override bool Match(int index, ReferenceObject @object, ComplexHierarchyLink link, ReferenceObjectInstance objectInstance, ComparisonOperator @operator, object value)
		{
			var linkNomenclature = link as NomenclatureHierarchyLink;
			if (linkNomenclature == null)
				return false;

			var valueCollection = linkNomenclature.StructureTypes;

			// When more items follow in the path, the condition applies to a deeper parameter.
			// Each structure type is passed to Path[index + 1], and the first match is enough. For
			// example, with two structure types, it is true if either one satisfies the next item.
			if (Path.Count > index + 1)
			{
				foreach (StructureTypesReferenceObject referenceObject in valueCollection)
				{
					if (Path[index + 1].Match(index + 1, referenceObject, null, null, @operator, value))
						return true;
				}
			}
			else
			{
				// Null checks look only at the first element, and FirstOrDefault gives null for an
				// empty collection. An empty collection therefore matches IsNull, and a non-empty
				// one matches IsNotNull.
				if (@operator == ComparisonOperator.IsNull || @operator == ComparisonOperator.IsNotNull)
					return @operator.Compare(valueCollection.FirstOrDefault(), value);

				// Other operators succeed if any single structure type compares true, so NotEqual
				// is true as soon as one element differs from the value.
				foreach (StructureTypesReferenceObject termValue in valueCollection)
				{
					if (@operator.Compare(termValue, value))
						return true;
				}
			}

			return false;
		}

		internal override PathItem FindCopyInParent(PathItem parent)
		
		{
			if (parent is null)
				throw new ArgumentNullException(nameof(parent));

			// A parent with no child of this type throws InvalidOperationException instead of
			// returning null.
			return parent.FindChildItem<StructureTypesPathItem>(PathItemType.StructureTypes) ?? throw new InvalidOperationException(PathItemType.StructureTypes.EnumToString());
		}

		internal override string Serialize(ObjectSerializationMode mode) => mode != ObjectSerializationMode.Name ? Id : Name;

		internal override LoadSettings AddToLoadSettings(LoadSettings loadSettings)
		{
			return null;
		}

		/// <inheritdoc />
		public override bool IsOneToMany() => true;

		internal override void AddToSearchField(SearchField searchField)
		{
			// Parent must be a HierarchyGroupPathItem, or the cast throws. Its group id is added
			// to the field's parameter path ahead of the structure types target.
			searchField.PathToParameter.Add(((HierarchyGroupPathItem)Parent).Group.Id);

			// The server reads structure types through its own join (SearchTargets.StructureTypes).
			searchField.SearchTarget = SearchTargets.StructureTypes;
		}

		// Преобразование значения в строку для передачи в внутренний запрос/XML
		internal override string SerializeTermValue(object value, ObjectSerializationMode mode)
		{
			var structureType = value as StructureTypesReferenceObject;
			if (structureType == null)
				return null;

			// Name mode gives display text, and every other mode gives the Guid. ParseTermValue
			// reads that Guid form back through Guid.TryParse.
			if (mode == ObjectSerializationMode.Name)
				return structureType.ToString();

			return structureType.Guid.ToString();
		}

		// Преобразование строки в значение для передачи в условия поиска
		internal override object ParseTermValue(string value)
		{
			// Null or empty text gives no value instead of a lookup.
			if (string.IsNullOrEmpty(value))
				return null;

			var references = Group.Connection.References.StructureTypes;

			if (Guid.TryParse(value, out Guid guid))
			{
				return references.Find(guid);
			}

			// Text that is not a Guid is treated as the value of the default visible parameter.
			// For example, a type's display name is looked up with FindOne.
			return references.FindOne(references.ParameterGroup.DefaultVisibleParameter, value);
		}

		// Проверка, что значение соответствует типу условия критерия
		internal override bool IsValidTermValue(object value, ReferenceObjectTerm term, bool throwOnError)
		{
			return true;
		}

		// Преобразование значения, чтобы оно поддерживалось сервером
		internal override object GetServerTermValue(object value)
		{
			// The server receives a number: null becomes 0, and an int is passed through as an id
			// that is already resolved.
			if (value == null)
				return 0;

			if (value is int)
				return value;

			// Any other value is resolved to a structure type object with throwOnError set, so an
			// unknown value throws instead of being sent.
			value = GetStructureType(value, true);
			return value == null ? -1 : ((ReferenceObject)value).Id;
		}

		private object GetStructureType(object value, bool throwOnError)
		{
			if (value == null)
				return null;

			var structureType = value as StructureTypesReferenceObject;
			if (structureType != null)
				return structureType;

			var references = Group.Connection.References.StructureTypes;

			// An int is looked up by Id and a Guid by Guid. Anything else, such as a string, is
			// matched against the group's default visible parameter, which
			// ValidateDefaultParameter checks first.
			if (value is int)
			{
				var id = (int)value;
				structureType = references.Find(id);
			}
			else if (value is Guid)
			{
				var guid = (Guid)value;
				structureType = references.Find(guid);
			}
			else
			{
				Group.ValidateDefaultParameter();

				structureType = references.FindOne(Group.DefaultVisibleParameter, value);
			}

			// The lookup itself can return null; the exception is raised only when the caller
			// asked for it.
			if (structureType == null && throwOnError)
			{
				throw new ArgumentException(string.Format(Strings.Messages.ReferenceDoesNotContainReferenceObject, Group, value), nameof(value));
			}

			return structureType;
		}
		#endregion
	}
}
