using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Borrowing
{
	/// <summary>
	/// Параметры заимствования: заимствуемые объекты и дерево их элементов (<see cref="BorrowObject"/>), объект назначения,
	/// действия со связями и созданные объекты. Все элементы дерева создаются и находятся через эти параметры.
	/// </summary>
	public class BorrowObjectStruct : IBorrowObjecelreRio, ILinkActions, IDisposable
	{
		private readonly List<ReferenceObjectWithLink> _sourceObjects;
		private readonly List<BorrowObject> _borrowObjects = new List<BorrowObject>();
		private readonly Dictionary<BorrowObject, BorrowObject> _items = new Dictionary<BorrowObject, BorrowObject>();
		private Reference _borrowReference;

		public BorrowObjectStruct(ICollection<ReferenceObject> objects)
			: this(objects.Select(obj => new ReferenceObjectWithLink(obj)))
		{
		}

		public BorrowObjectStruct(ICollection<ComplexHierarchyLink> links)
			: this(links.Select(link => new ReferenceObjectWithLink(link.ChildObject, link)))
		{
		}

		public BorrowObjectStruct(ReferenceObject obj)
			: this(new[] { new ReferenceObjectWithLink(obj) })
		{
		}

		public BorrowObjectStruct(ComplexHierarchyLink link)
			: this(new[] { new ReferenceObjectWithLink(link.ChildObject, link) })
		{
		}

		private BorrowObjectStruct(IEnumerable<ReferenceObjectWithLink> sourceObjects)
		{
			_sourceObjects = sourceObjects.ToList();
			foreach (var source in _sourceObjects)
				_borrowObjects.Add(Create(source.ReferenceObject, source.Link, null));
		}

		/// <summary>
		/// Заимствуемые объекты.
		/// </summary>
		public IReadOnlyList<ReferenceObjectWithLink> SourceObjects => _sourceObjects;

		/// <summary>
		/// Элементы заимствования заимствуемых объектов (корни дерева).
		/// </summary>
		public IReadOnlyList<BorrowObject> BorrowObjects => _borrowObjects;

		/// <summary>
		/// Справочник заимствуемых объектов.
		/// </summary>
		public Reference Reference => _sourceObjects.FirstOrDefault()?.ReferenceObject.Reference;

		/// <summary>
		/// Справочник, в котором создаются объекты; по умолчанию справочник заимствуемых объектов.
		/// </summary>
		public Reference BorrowReference
		{
			get => _borrowReference ?? Reference;
			set => _borrowReference = value;
		}

		/// <summary>
		/// Объект, в который заимствуются объекты; <c>null</c> — корень справочника.
		/// </summary>
		public ReferenceObject DestinationObject { get; set; }

		/// <summary>
		/// Созданные объекты верхнего уровня.
		/// </summary>
		public List<ReferenceObject> ResultObjects { get; } = new List<ReferenceObject>();

		/// <summary>
		/// Действия со связями заимствуемых объектов.
		/// </summary>
		public HashSet<BorrowLinkInfo> LinkActions { get; } = new HashSet<BorrowLinkInfo>();

		/// <summary>
		/// Очищать у созданных объектов связи, не указанные в <see cref="LinkActions"/>.
		/// </summary>
		public bool ClearHiddenLinks { get; set; }

		/// <summary>
		/// Копировать файлы заимствуемых объектов.
		/// </summary>
		public bool SupportCopyFiles { get; set; }

		/// <summary>
		/// Контекст копирования прототипа; нужен, если справочник заимствования в режиме прототипа.
		/// </summary>
		public CopyReferenceObjectsContext PrototypeCopyContext { get; set; }

		/// <summary>
		/// Формула, выполняемая после заимствования.
		/// </summary>
		public string Formula { get; set; }

		/// <summary>
		/// Дополнительное наименование заимствования.
		/// </summary>
		public string AdditionalName { get; set; }

		/// <summary>
		/// Задает новое значение параметра заимствуемых объектов.
		/// </summary>
		public void AddUniqueParameter(ParameterInfo parameter, object value)
		{
			foreach (var borrowObject in _borrowObjects)
				borrowObject.AddObjectParameter(parameter, null, value, true);
		}

		/// <summary>
		/// Находит элемент заимствования объекта (с иерархической ссылкой).
		/// </summary>
		/// <param name="create">Создать элемент верхнего уровня, если он не найден.</param>
		public BorrowObject GetObject(ReferenceObject referenceObject, ComplexHierarchyLink link, bool create = true)
		{
			var key = new BorrowObject(referenceObject, link, null);
			if (_items.TryGetValue(key, out var item))
				return item;

			return create ? Create(referenceObject, link, null) : null;
		}

		/// <summary>
		/// Заменяет объект назначения тем же объектом из справочника заимствования.
		/// </summary>
		internal void ForceUpdateDestinationObject(ReferenceObject destinationObject)
		{
			DestinationObject = destinationObject;
		}

		BorrowObject IBorrowObjecelreRio.Create(ReferenceObject referenceObject, ComplexHierarchyLink link, BorrowObject parent)
		{
			return Create(referenceObject, link, parent);
		}

		/// <summary>
		/// Creates a hierarchy item; below a linked object the items are its children.
		/// </summary>
		private BorrowObject Create(ReferenceObject referenceObject, ComplexHierarchyLink link, BorrowObject parent)
		{
			BorrowObject item;
			if (parent is BorrowLinkedObject || parent is BorrowLinkedObjectChild)
				item = referenceObject == null ? new BorrowLinkedObjectChild(link, parent) : new BorrowLinkedObjectChild(referenceObject, link, parent);
			else
				item = referenceObject == null ? new BorrowObject(link, parent) : new BorrowObject(referenceObject, link, parent);

			return Register(item, true);
		}

		BorrowLinkedObject IBorrowObjecelreRio.CreateLinked(ReferenceObject obj, BorrowObject parent)
		{
			return (BorrowLinkedObject)Register(new BorrowLinkedObject(obj, parent), false);
		}

		BorrowLinkedObject IBorrowObjecelreRio.CreateLinked(ComplexHierarchyLink link, BorrowObject parent)
		{
			return (BorrowLinkedObject)Register(new BorrowLinkedObject(link, parent), false);
		}

		/// <summary>
		/// Hierarchy items replace a linked item of the same object in the lookup, not the reverse.
		/// </summary>
		private BorrowObject Register(BorrowObject item, bool isHierarchyItem)
		{
			item.Factory = this;
			item.LInksToLoad = this;

			if (isHierarchyItem || !_items.ContainsKey(item))
				_items[item] = item;

			item.CalculateStatus(init: true);
			return item;
		}

		public void Dispose()
		{
			_items.Clear();
			_borrowObjects.Clear();
			_sourceObjects.Clear();
			ResultObjects.Clear();
		}
	}
}
