/*
 * Models one node of a tree of objects to be borrowed. Each node wraps a reference object and/or a
 * complex hierarchy link, loads its hierarchy children and the objects linked through chosen links
 * on demand, and keeps a status telling whether borrowing would create a new object or hit an
 * existing one. Parameter overrides recorded by AddObjectParameter feed the unique-index value
 * map, and CalculateStatus turns that map into the status through the reference's unique-object
 * check. A status change can flip HasChildren and raises events. Children's results depend on
 * their parent's status, so recalculation runs from parents down.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Borrowing
{
	/// <summary>
	/// Класс, содержащий информацию об объекте, который в будущем необходимо заимствовать
	/// </summary>
	[DebuggerDisplay("{ReferenceObject}, Подключение: {ComplexLink}, HasChildren: {HasChildren}, Статус: {_status}")]
	public class BorrowObject : IEquatable<BorrowObject>
	{
		/// <summary>
		/// Current status, set in this class only by CalculateStatus. Children read it directly
		/// through CheckParentStatus and UpdateHasChildren, so a parent's status must be computed
		/// before its children's.
		/// </summary>
		private protected BorrowObjectStatus _status;

		/// <summary>
		/// Object that blocks creation according to the last unique check. When no unique parameter
		/// is overridden it is ReferenceObject itself. It is exposed through
		/// ExistingUniqueObjectByEqualsParameters and compared in UpdateHasChildren for the root.
		/// </summary>
		private ReferenceObject _existingUniqueObject;
		/// <summary>
		/// Overridden parameters. Null until the first AddObjectParameter call. An entry is removed
		/// again when its new value equals the original, or when the object does not end up New.
		/// </summary>
		private List<BorrowParameterObject> _parameters;
		/// <summary>
		/// Cache for Reference; filled from ReferenceObject on first read unless assigned first.
		/// </summary>
		private Reference _reference;

		/// <summary>
		/// Forced revision type; any non-empty value makes CalculateStatus return New regardless of
		/// unique values.
		/// </summary>
		private Guid _revisionTypeGuid;

		/// <summary>
		/// Событие об изменении статуса
		/// </summary>
		public event BorrowStatusChangedHandler StatusChanged;

		/// <summary>
		/// Событие об изменении признака наличия дочерних объектов
		/// </summary>
		public event EventHandler HasChildrenChanged;

		/// <summary>
		/// Builds a node for an explicit object; link and parent may be null, and a null parent
		/// makes the node a root. A null object throws.
		/// </summary>
		protected internal BorrowObject(ReferenceObject referenceObject, ComplexHierarchyLink link, BorrowObject parent)
		{
			if (referenceObject == null)
			{
				throw new ArgumentNullException(nameof(referenceObject));
			}

			ReferenceObject = referenceObject;
			ComplexLink = link;
			this._parent = parent;
		}

		/// <summary>
		/// Builds a node from a hierarchy link, taking the object from the link's child side; a
		/// null link throws.
		/// </summary>
		internal BorrowObject(ComplexHierarchyLink link, BorrowObject parent)
		{
			if (link == null)
			{
				throw new ArgumentNullException(nameof(link));
			}

			ReferenceObject = link.ChildObject;
			ComplexLink = link;
			this._parent = parent;
		}

		/// <summary>
		/// Link keys with actions, used when LoadChildren gets no explicit set; UpdateHasChildren
		/// also reads it to decide which links to probe.
		/// </summary>
		internal ILinkActions LInksToLoad { get; set; }
		/// <summary>
		/// Creates child and linked nodes during loading, so it must be assigned before
		/// LoadChildren builds any.
		/// </summary>
		internal IBorrowObjecelreRio Factory { get; set; }

		/// <summary>
		/// Инициализированная ссылка
		/// </summary>
		public Reference Reference
		{
			get
			{
				// A value assigned through the setter is kept; otherwise the reference is taken
				// lazily from the object.
				if (_reference == null && ReferenceObject != null)
				{
					_reference = ReferenceObject.Reference;
				}

				return _reference;
			}
			set
			{
				_reference = value;
			}
		}

		/// <summary>
		/// Признак наличия дочерних объектов (элементов спецификаций)
		/// </summary>
		public virtual bool HasChildren
		{
			get
			{
				return _hasChildren;
			}
		}

		/// <summary>
		/// Объект
		/// </summary>
		public ReferenceObject ReferenceObject { get; private set; }

		/// <summary>
		/// Подключение
		/// </summary>
		public ComplexHierarchyLink ComplexLink { get; internal set; }

		/// <summary>
		/// Игнорировать
		/// </summary>
		public bool Ignored { get; set; }

		/// <summary>
		/// Принудительный GUID типа ревизии
		/// </summary>
		public Guid RevisionTypeGuid
		{
			get
			{
				return _revisionTypeGuid;
			}
			set
			{
				// Returning on an unchanged value avoids a full tree recalculation.
				if (_revisionTypeGuid == value)
				{
					return;
				}
	
				_revisionTypeGuid = value;

				// Children read their parent's status, so a forced revision can change descendants
				// too; the whole tree is recalculated starting from the root, not just this node.
				ReCalculateTreeStatuses(this);
			}
		}

		/// <summary>
		/// Применять ограничения из заимствования
		/// </summary>
		public bool CopyApplicability { get; set; }

		/// <summary>
		/// Существуют объекты с параметрами, равными заданным
		/// </summary>
		public bool ExistEqualsParameters { get; private set; }

		/// <summary>
		/// Существуют объекты с параметрами соответствия, равными заданным
		/// </summary>
		public bool ExistEqualsOnlyLinkParameters { get; private set; }

		/// <summary>
		/// Hierarchy children, built once by LoadChildrenInternal and never cleared in this class.
		/// </summary>
		private readonly List<BorrowObject> _children = new();
		/// <summary>
		/// Linked objects per link key. A key with an empty list means the link was examined and
		/// had no valid objects, which differs from a missing key.
		/// </summary>
		private readonly Dictionary<BorrowLinkKey, List<BorrowLinkedObject>> _linkedObjects = new();
		/// <summary>
		/// Set at the very end of LoadChildrenInternal; until then every linked-object query
		/// returns empty.
		/// </summary>
		private bool _childrenLoaded;

		/// <summary>
		/// Признак того, что дочерние объекты загружены
		/// </summary>
		public bool IsChildrenLoaded
		{
			get
			{
				return _childrenLoaded;
			}
		}

		/// <summary>
		/// Дочерние объекты
		/// </summary>
		public ReadOnlyCollection<BorrowObject> Children
		{
			// A read-only wrapper over the live list, so children added by a later load show up in
			// it.
			get { return _children.AsReadOnly(); }
		}

		/// <summary>
		/// Параметры BorrowObject, которые отличаются от параметров ReferenceObject
		/// </summary>
		public ReadOnlyCollection<BorrowParameterObject> BorrowParameters
		{
			get
			{
				if (_parameters != null)
				{
					return _parameters.AsReadOnly();
				}

				// With no overrides yet, each read returns a new empty collection.
				return new List<BorrowParameterObject>().AsReadOnly();
			}
		}

		private BorrowObject _parent;

		/// <summary>
		/// Родительский объект
		/// </summary>
		public BorrowObject Parent
		{
			get { return _parent; }
		}

		/// <summary>
		/// Есть ли у текущих children элементы, связанные по заданной связи
		/// </summary>
		/// <param name="linkKey">Ключ связи</param>
		/// <returns></returns>
		public bool HasAnyLinkedObject(BorrowLinkKey linkKey)
			=> _childrenLoaded && _linkedObjects.TryGetValue(linkKey, out var objs) && objs.Count > 0;
		/// <summary>
		/// Same as the key overload, building the key from a link id and a swap flag.
		/// </summary>
		public bool HasAnyLinkedObject(Guid linkId, bool isSwapped)
			=> _childrenLoaded && _linkedObjects.TryGetValue(new BorrowLinkKey(linkId, isSwapped), out var objs) && objs.Count > 0;
		/// <summary>
		/// Once loaded, returns the stored list itself, not a copy; an unknown key or an unloaded
		/// node yields an empty sequence.
		/// </summary>
		public IEnumerable<BorrowLinkedObject> GetLinkedObjects(BorrowLinkKey linkKey)
		{
			if (!_childrenLoaded)
				return Enumerable.Empty<BorrowLinkedObject>();
			if (!_linkedObjects.TryGetValue(linkKey, out var objs))
				return Enumerable.Empty<BorrowLinkedObject>();
			return objs;
		}
		public IReadOnlyDictionary<BorrowLinkKey, List<BorrowLinkedObject>> GetLinkedObjects()
		{
			if (!_childrenLoaded)
			{
				return new ReadOnlyDictionary<BorrowLinkKey, List<BorrowLinkedObject>>(new Dictionary<BorrowLinkKey, List<BorrowLinkedObject>>());
			}

			// The wrapper sits over the live dictionary, and its values are the mutable stored
			// lists.
			return new ReadOnlyDictionary<BorrowLinkKey, List<BorrowLinkedObject>>(_linkedObjects);
		}

		public void LoadChildren(HashSet<BorrowLinkInfo> linksToLoad = null)
		{
			// The public entry always recalculates this node's own status after loading.
			LoadChildrenInternal(recalcTreeStatuses: true, linksToLoad);
		}

		/// <summary>
		/// Builds hierarchy children only on the first call, then rebuilds the linked-object
		/// dictionary for the requested keys, then updates HasChildren and statuses. With
		/// recalcTreeStatuses true only this node's status is recalculated. With false, each direct
		/// child and each linked object is recalculated instead, and this node's status is left as
		/// is.
		/// </summary>
		internal void LoadChildrenInternal(bool recalcTreeStatuses = true, HashSet<BorrowLinkInfo> linksToLoad = null)
		{
			// linksToLoad: явно указанные, иначе сохраненные в LInksToLoad

			linksToLoad ??= LInksToLoad?.LinkActions;

			// Example: stored keys {A,B} and requested {B,A} compare equal as sets, so the call
			// returns at once. Requested {A} falls through: A keeps its objects and actions, and B
			// is removed further down.
			if (_childrenLoaded)
			{
				// Если уже загружено: без связей - сбрасываем связанные объекты, с теми же связями - повторная загрузка не нужна
				if (linksToLoad.IsNullOrEmpty())
				{
					_linkedObjects.Clear();
				}
				else if (AreEqual(linksToLoad.Select(x => x.Key).ToHashSet(), _linkedObjects.Keys.ToHashSet()))
				{
					// This early return also skips UpdateHasChildren and every status
					// recalculation.
					return;
				}
			}

			// Fills the list for one key by trying, in order: swapped to-one, swapped to-many,
			// direct many, direct single, and a relation to a complex hierarchy. The first match
			// stores a list, possibly empty, and returns. Only items passing IsValid are wrapped
			// by Factory, and each gets the link's action with a forced status calculation.
			void initLinkedObjects(ReferenceObject ro, BorrowLinkKey linkKey, BorrowLinkedObjectAction action)
			{
				if (ro is null)
					return;

				// A swapped key that matches neither swapped kind returns without storing any
				// entry.
				if (linkKey.IsSwapped)
				{
					// SwappedToOne
					if (ro.Links.SwappedToOne.Find(linkKey.LinkId) is { } oneToOneLink)
					{
						var objs = new List<BorrowLinkedObject>();
						_linkedObjects[linkKey] = objs;
						if (IsValid(oneToOneLink.LinkedObject))
						{
							objs.Add(Factory.CreateLinked(oneToOneLink.LinkedObject, this));
							objs.ForEach(x => x.SetAction(action, forceCalcStatus: true));
						}
						return;
					}

					// SwappedToMany
					if (ro.Links.SwappedToMany.Find(linkKey.LinkId) is OneToManyRelation cfother)
					{
						var objs = new List<BorrowLinkedObject>();
						_linkedObjects[linkKey] = objs;
						if (!cfother.IsEmptyLinkedObjects)
						{
							// загрузка только id'шников, это ок
							cfother.Objects.Load();
							objs.AddRange(cfother.Where(x => { return IsValid(x); }).Select(linkedObject => Factory.CreateLinked(linkedObject, this)));
							objs.ForEach(x => x.SetAction(action, forceCalcStatus: true));
						}
					}
					return;
				}
				else if (ro.TryGetObjects(linkKey.LinkId, out var cflinkedObjects))
				{
					var objs = new List<BorrowLinkedObject>();
					_linkedObjects[linkKey] = objs;
					objs.AddRange(cflinkedObjects.Where(x => { return IsValid(x); }).Select(linkedObject => Factory.CreateLinked(linkedObject, this)));
					objs.ForEach(x => x.SetAction(action, forceCalcStatus: true));
					return;
				}
				else if (ro.TryGetObject(linkKey.LinkId, out var linkedObject))
				{
					var objs = new List<BorrowLinkedObject>();
					_linkedObjects[linkKey] = objs;
					if (IsValid(linkedObject))
					{
						objs.Add(Factory.CreateLinked(linkedObject, this));
						objs.ForEach(x => x.SetAction(action, forceCalcStatus: true));
					}
					return;
				}
				else if (ro.FindRelation(linkKey.LinkId) is { } parameterGroup)
				{
					var objs = new List<BorrowLinkedObject>();
					_linkedObjects[linkKey] = objs;
					if (ro.Links.FindToOneToComplexHierarchyLink(parameterGroup) is { } oneToOneLink)
					{
						if (IsValid(oneToOneLink.LinkedComplexLink))
						{
							objs.Add(Factory.CreateLinked(oneToOneLink.LinkedComplexLink, this));
							objs.ForEach(x => x.SetAction(action, forceCalcStatus: true));
						}
					}
					else if (ro.Links.FindToManyToComplexHierarchyLink(parameterGroup) is { } oneToManyLink)
					{
						foreach (var ccflink in oneToManyLink.GetLinkedComplexLinks())
						{
							if (IsValid(ccflink))
							{
								objs.Add(Factory.CreateLinked(ccflink, this));
								objs.ForEach(x => x.SetAction(action, forceCalcStatus: true));
							}
						}
					}
					return;
				}

				// Если массив связанных объектов не был определен
				_linkedObjects[linkKey] = new();
			}

			// Children are built only on the first load and only when the reference has a
			// hierarchy; later calls leave _children untouched.
			if (!_childrenLoaded && ReferenceObject.Reference.ParameterGroup.HasHierarchy)
			{
				// For a complex hierarchy, each child comes from one of the object's hierarchy
				// links and is created with no object passed.
				if (ReferenceObject.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex && ReferenceObject.Children?.Parent != null)
				{
					foreach (var link in ReferenceObject.Children.GetHierarchyLinks())
					{
						// A null link passes this filter and still gets a node; only non-null
						// links in the recycle bin or deleted in the design context are skipped.
						if (link is not null && !IsValid(link))
						{
							continue;
						}

						_children.Add(Factory.Create(referenceObject: null, link, parent: this));
					}
				}
				else
				{
					// By default the valid children are used as found.
					Func<IEnumerable<ReferenceObject>, IEnumerable<ReferenceObject>> createReference
						= x => x;

					// When the reference has a slave link group, the valid children are found
					// again by id in a reference created from that group. Example: children with
					// ids 5 and 9 become reference.Find([5, 9]).
					if (ReferenceObject.Reference.LinkInfo?.LinkGroup?.SlaveGroup != null)
					{
						var reference = ReferenceObject.Reference.LinkInfo.LinkGroup.SlaveGroup.ReferenceInfo.CreateReference();
						createReference = x => reference.Find(x.Select(a => a.Id).ToArray());
					}

					foreach (var child in createReference.Invoke(ReferenceObject.Children.Where(x => IsValid(x))))
					{
						_children.Add(Factory.Create(child, link: null, parent: this));
					}
				}
			}

			// Если переданы конкретные связи, значит нужно определить объекты, связанные только по ним
			if (!linksToLoad.IsNullOrEmpty())
			{
				// Keys already present keep their objects and actions; only new keys are loaded.
				foreach (var link in linksToLoad)
				{
					// Если массив объектов уже определен - не нужно сбрасывать объекты и действия
					if (!_linkedObjects.ContainsKey(link.Key))
					{
						initLinkedObjects(ReferenceObject, link.Key, link.Action);
					}
				}

				// Удаляем объекты по связям, которых нет в linksToLoad
				foreach (var linkId in _linkedObjects.Keys.ToArray())
				{
					if (!linksToLoad.Any(x => x.Key == linkId))
						_linkedObjects.Remove(linkId);
				}
			}

			// HasChildren for this node is refreshed before statuses; CalculateStatus refreshes it
			// again if the status changes.
			UpdateHasChildren();
			if (recalcTreeStatuses)
			{
				CalculateStatus(init: false);
			}
			else
			{
				_children.ForEach(x => x.CalculateStatus(init: false));
				foreach (var item in _linkedObjects)
				{
					item.Value.ForEach(x => x.CalculateStatus(init: false));
				}
			}

			// A child's HasChildren depends on its own status and its parent's, so it is refreshed
			// after the statuses above.
			_children.ForEach(x => x.UpdateHasChildren());

			// Set last, so HasAnyLinkedObject and GetLinkedObjects still return empty during the
			// load, including in event handlers raised by the status calculation.
			_childrenLoaded = true;
		}

		/// <summary>
		/// A link counts only when present, not in the recycle bin and not deleted in the design
		/// context; objects are checked the same way below.
		/// </summary>
		private bool IsValid(ComplexHierarchyLink link) => link != null && !link.IsInRecycleBin && !link.DeletedInDesignContext;
		private bool IsValid(ReferenceObject ro) => ro != null && !ro.IsInRecycleBin && !ro.SystemFields.DeletedInDesignContext;

		/// <summary>
		/// Two null or empty sets are equal. Otherwise the counts must match and every key of first
		/// must be found in second. Example: {A,B} against {B,A} gives true; {A} against {A,B}
		/// fails on count.
		/// </summary>
		private static bool AreEqual(HashSet<BorrowLinkKey> first, HashSet<BorrowLinkKey> second)
		{
			if (second.IsNullOrEmpty() && first.IsNullOrEmpty())
			{
				return true;
			}
			if (!second.IsNullOrEmpty() && first.IsNullOrEmpty() || (second.IsNullOrEmpty() && !first.IsNullOrEmpty() || second.Count != first.Count))
			{
				return false;
			}

			foreach (var link in first)
			{
				if (!second.TryGetValue(link, out var secondLink) || secondLink != link)
				{
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Virtual hook; the base returns true only when a parent exists and its current status is
		/// New, so a root gets false.
		/// </summary>
		private protected virtual bool CheckParentStatus()
		{
			return Parent?._status == BorrowObjectStatus.New;
		}

		/// <summary>
		/// Расчитать статус объекта
		/// </summary>
		/// <param name="init">Признак необходимости оповещения об изменении статуса</param>
		protected internal virtual void CalculateStatus(bool init = false)
		{
			var prevStatus = _status;

			if (ReferenceObject == null)
			{
				_status = BorrowObjectStatus.New;
			}
			else if (RevisionTypeGuid != Guid.Empty)
			{
				_status = BorrowObjectStatus.New;
			}
			else
			{
				// Если родитель будет новым, то дочерние объекты, уникальный индекс которых включает родителя, также будут новыми
				var isNewParent = CheckParentStatus() && Parent?._status == BorrowObjectStatus.New;

				var map = GetParameterValuesForCheckUniqueCore(isNewParent, out bool existUniqueBorrowParameter, out var uniqueParameters);
				// No unique parameter is overridden. If the class has a unique index (still
				// non-null after the parent check), the object itself counts as the match:
				// ExistButNotActual for a complex hierarchy, AlreadyExist otherwise. With no
				// index, or one cleared by the parent check, the status is New.
				if (!existUniqueBorrowParameter)
				{
					if (uniqueParameters != null)
					{
						_status = Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex
							? BorrowObjectStatus.ExistButNotActual
							: BorrowObjectStatus.AlreadyExist;

						_existingUniqueObject = ReferenceObject;
					}
					else
					{
						_status = BorrowObjectStatus.New;
					}
				}
				else
				{
					// An overridden unique value exists, so the reference decides whether an
					// object with these values can be created. If it cannot, existingObject is the
					// one that collides.
					_status = Reference.CanCreateUniqueObject(ReferenceObject.Class, map, out var existingObject)
						? BorrowObjectStatus.New
						: Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Complex
							? BorrowObjectStatus.ExistButNotActual
							: BorrowObjectStatus.AlreadyExist;
					_existingUniqueObject = existingObject;
				}
			}

			// The HasChildren refresh and the event happen only on a real change and only when
			// init is false.
			if (!init && prevStatus != _status)
			{
				UpdateHasChildren();
				RaiseStatusChanged(prevStatus, _status);
			}
		}

		/// <summary>
		/// Follows Parent links up to the node that has none.
		/// </summary>
		private static BorrowObject FindRoot(BorrowObject root)
		{
			while (root.Parent != null)
			{
				root = root.Parent;
			}

			return root;
		}

		private static void ReCalculateTreeStatuses(BorrowObject item)
		{
			CalculateStatusRecursive(FindRoot(item));
		}

		/// <summary>
		/// Расчитать статус объекта рекурсивно (с указанием, нужно ли рассчитывать результат для item)
		/// </summary>
		/// <param name="item">Объект</param>
		protected static void CalculateStatusRecursive(BorrowObject item, bool calculateItemStatus = true)
		{
			if (calculateItemStatus)
				item.CalculateStatus();

			foreach (var child in item.Children)
			{
				CalculateStatusRecursive(child);
			}

			foreach (var subItem in item._linkedObjects.Values)
			{
				subItem.ForEach(child => CalculateStatusRecursive(child));
			}
		}

		/// <summary>
		/// Вызвать событие об изменении статуса и признака наличия дочерних объектов
		/// </summary>
		/// <param name="prevStatus">Предыдущий статус объекта</param>
		/// <param name="newStatus">Новый статус объекта</param>
		protected void RaiseStatusChanged(BorrowObjectStatus prevStatus, BorrowObjectStatus newStatus)
		{
			StatusChanged?.Invoke(this, prevStatus, newStatus);
		}

		/// <summary>
		/// Cached expansion flag, changed only by UpdateHasChildren.
		/// </summary>
		private bool _hasChildren;

		/// <summary>
		/// Decides whether the node may be expanded. If the object has no hierarchy children, it
		/// probes the configured links for any non-empty one, and without such a link the flag is
		/// false. Otherwise a root gets true except in one existing-object case, and a non-root
		/// gets true only when it is New and its parent is New or is the root. HasChildrenChanged
		/// is raised when the value flips.
		/// </summary>
		internal void UpdateHasChildren()
		{
			var prevHasChildren = _hasChildren;

			var linksToLoad = LInksToLoad?.LinkActions;

			// Without an object, the method returns before anything: the flag keeps its old value
			// and no event is raised.
			if (ReferenceObject is null)
			{
				return;
			}

			if (!ReferenceObject.HasChildren)
			{
				bool anyLinkWithObjects = false;

				void LoadLinks(ReferenceObject referenceObject)
				{
					if (referenceObject is null)
					{
						return;
					}

					// With no configured links, anyLinkWithObjects stays false and the flag
					// becomes false.
					if (!linksToLoad.IsNullOrEmpty())
					{
						// Определяем связи, которые нужно загрузить, но которые еще не загружены
						List<LinkInfo> linkInfos = new();

						// Links already loaded (or with ids loaded) are judged at once: an empty
						// one is skipped, and a non-empty one ends the scan. Links not yet loaded
						// are collected for a single load below.
						foreach (var linkKey in linksToLoad.Select(x => x.Key))
						{
							if (linkKey.IsSwapped && referenceObject.Links.SwappedToOne.Find(linkKey.LinkId) is { } ssoLink)
							{
								if (ssoLink.IsLoaded || ssoLink.IsLinkedObjectIdsLoaded)
								{
									if (ssoLink.IsEmptyLinkedObjects)
										continue;

									anyLinkWithObjects = true;
									break;
								}
								else
									linkInfos.Add(ssoLink);
							}
							else
							if (!linkKey.IsSwapped && referenceObject.Links.ToOne.Find(linkKey.LinkId) is { } soLink)
							{
								if (soLink.IsLoaded || soLink.IsLinkedObjectIdsLoaded)
								{
									if (soLink.IsEmptyLinkedObjects)
										continue;

									anyLinkWithObjects = true;
									break;
								}
								else
									linkInfos.Add(soLink);
							}
							else if (linkKey.IsSwapped && referenceObject.Links.SwappedToMany.Find(linkKey.LinkId) is { } ssmLink)
							{
								if (ssmLink.IsLoaded || ssmLink.IsLinkedObjectIdsLoaded)
								{
									if (ssmLink.IsEmptyLinkedObjects)
										continue;

									anyLinkWithObjects = true;
									break;
								}
								else
									linkInfos.Add(ssmLink);
							}
							else if (!linkKey.IsSwapped && referenceObject.Links.ToMany.Find(linkKey.LinkId) is { } smLink)
							{
								if (smLink.IsLoaded || smLink.IsLinkedObjectIdsLoaded)
								{
									if (smLink.IsEmptyLinkedObjects)
										continue;

									anyLinkWithObjects = true;
									break;
								}
								else
									linkInfos.Add(smLink);
							}
							else if (referenceObject.Links.AnyReference.Find(linkKey.LinkId) is { } arLink)
							{
								if (arLink.IsLoaded || arLink.IsLinkedObjectIdsLoaded)
								{
									if (arLink.IsEmptyLinkedObjects)
										continue;

									anyLinkWithObjects = true;
									break;
								}
								else
									linkInfos.Add(arLink);
							}
							else if (referenceObject.FindRelation(linkKey.LinkId) is { } parameterGroup)
							{
								// Один к одному Машинной
								if (referenceObject.Links.FindToOneToComplexHierarchyLink(parameterGroup) is { } oneToOneLink)
								{
									if (oneToOneLink.IsLoaded || oneToOneLink.IsLinkedObjectIdsLoaded)
									{
										if (oneToOneLink.IsEmptyLinkedObjects)
											continue;

										anyLinkWithObjects = true;
										break;
									}
									else
										linkInfos.Add(oneToOneLink);
								}
								// Один ко многим Машинной
								else if (referenceObject.Links.FindToManyToComplexHierarchyLink(parameterGroup) is { } oneToManyLink)
								{
									if (oneToManyLink.IsLoaded || oneToManyLink.IsLinkedObjectIdsLoaded)
									{
										if (oneToManyLink.IsEmptyLinkedObjects)
											continue;

										anyLinkWithObjects = true;
										break;
									}
									else
										linkInfos.Add(oneToManyLink);
								}
							}
						}
						// Loading happens only when no already-loaded link proved to have objects;
						// all collected link groups are checked into one LoadSettings and loaded
						// in one call.
						if (!anyLinkWithObjects && linkInfos.Count > 0)
						{
							var loadSettings = new LoadSettings(referenceObject.Reference.ParameterGroup);
							linkInfos.ForEach(x => loadSettings.CheckLink(x.LinkGroup));

							// Load только ссылок
							referenceObject.Load(loadSettings);

							// After the load, each collected link is looked up again, and the
							// first non-empty one sets the flag.
							foreach (var defLink in linkInfos)
							{
								if ((defLink.Swapped ? referenceObject.Links.SwappedToOne.Find(defLink.LinkGroup)
									: referenceObject.Links.FindToOneLink(defLink.LinkGroup)) is { } soLoadedLink)
								{
									if (soLoadedLink.IsEmptyLinkedObjects)
										continue;

									anyLinkWithObjects = true;
									break;
								}
								else if ((defLink.Swapped ? referenceObject.Links.SwappedToMany.Find(defLink.LinkGroup)
									: referenceObject.Links.FindToManyRelation(defLink.LinkGroup)) is { } smLoadedLink)
								{
									if (smLoadedLink.IsEmptyLinkedObjects)
										continue;

									anyLinkWithObjects = true;
									break;
								}
								else if (referenceObject.Links.AnyReference.Find(defLink.LinkGroup) is { } arLoadedLink)
								{
									if (arLoadedLink.IsEmptyLinkedObjects)
										continue;

									anyLinkWithObjects = true;
									break;
								}
								else if (referenceObject.Links.FindToOneToComplexHierarchyLink(defLink.LinkGroup) is { } ootchLink)
								{
									if (ootchLink.IsEmptyLinkedObjects)
										continue;

									anyLinkWithObjects = true;
									break;
								}
								else if (referenceObject.Links.FindToManyToComplexHierarchyLink(defLink.LinkGroup) is { } otmhcLink)
								{
									if (otmhcLink.IsEmptyLinkedObjects)
										continue;

									anyLinkWithObjects = true;
									break;
								}
							}
						}
					}
				}

				LoadLinks(ReferenceObject);

				if (!anyLinkWithObjects)
				{
					_hasChildren = false;
					return;
				}
			}

			if (Parent == null)
			{
				// The root is collapsed only when its status is Exist, some overrides exist, they
				// are not all link parameters, and the colliding object is a different one.
				if (_status == BorrowObjectStatus.Exist && ExistEqualsParameters && !ExistEqualsOnlyLinkParameters && ReferenceObject != _existingUniqueObject)
				{
					_hasChildren = false;
				}
				else
				{
					_hasChildren = true;
				}
			}
			else
			{
				// Example: a child of the root needs only its own New status, because
				// Parent.Parent is null; a grandchild also needs its parent to be New.
				_hasChildren = (Parent._status == BorrowObjectStatus.New || Parent.Parent == null)
					&& _status == BorrowObjectStatus.New;
			}

			if (prevHasChildren != _hasChildren)
			{
				RaiseHasChildrenChanged();
			}
		}

		/// <summary>
		/// Вызвать событие об изменении признака наличия дочерних объектов
		/// </summary>
		private void RaiseHasChildrenChanged()
		{
			HasChildrenChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Заполнить коллекцию значений уникальных атрибутов объекта
		/// </summary>
		/// <param name="map">Словарь (Guid параметра, значение параметра)</param>
		public void FillBorrowParametersMap(IDictionary<Guid, object> map)
		{
			if (_parameters == null)
			{
				return;
			}

			foreach (var parameter in _parameters)
			{
				if (parameter.Parameter != null)
				{
					map.Add(parameter.Parameter.Guid, parameter.ToValue);
				}
			}
		}

		/// <summary>
		/// Получить коллекцию значений уникальных атрибутов объекта
		/// </summary>
		public IDictionary<Guid, object> GetBorrowParametersMap()
		{
			// A fresh map, so Add cannot hit an existing key here.
			Dictionary<Guid, object> map = new();
			FillBorrowParametersMap(map);

			return map;
		}

		/// <summary>
		/// Reflects the last CalculateStatus run.
		/// </summary>
		public ReferenceObject ExistingUniqueObjectByEqualsParameters 
			=> _existingUniqueObject;

		/// <summary>
		/// Получить статус
		/// </summary>
		/// <param name="recalc">Если true, то дополнительно перерасчитывается статус</param>
		public BorrowObjectStatus GetObjectStatus(bool recalc = false)
		{
			// Without recalc, the cached status from the last calculation is returned.
			if (recalc)
				CalculateStatus();

			return _status;
		}

		/// <summary>
		/// Получить параметры сопоставления для проверки на уникальность
		/// </summary>
		/// <param name="isNewParentObject">Флаг того, что родительский объект будет новым и параметры, отсутствующие у дочернего объекта, не будут проверяться</param>
		/// <param name="existUniqueBorrowParameter">Есть хотя бы один параметр машины равнозначностей, для которого установлено новое значение</param>
		/// <returns></returns>
		public Dictionary<Guid, object> GetParameterValuesForCheckUnique(bool isNewParentObject, out bool existUniqueBorrowParameter)
			=> GetParameterValuesForCheckUniqueCore(isNewParentObject, out existUniqueBorrowParameter, out _);

		/// <summary>
		/// Получить параметры сопоставления для проверки на уникальность
		/// </summary>
		/// <param name="isNewParentObject">Флаг того, что родительский объект будет новым и параметры, отсутствующие у дочернего объекта, не будут проверяться</param>
		/// <param name="existUniqueBorrowParameter">Есть хотя бы один параметр машины равнозначностей, для которого установлено новое значение</param>
		/// <param name="uniqueParameters">Параметры уникального индекса класса, определенные для объекта</param>
		private Dictionary<Guid, object> GetParameterValuesForCheckUniqueCore(bool isNewParentObject, out bool existUniqueBorrowParameter, out ReadOnlyCollection<Structure.UniqueIndex.Parameter> uniqueParameters)
		{
			var values = new Dictionary<Guid, object>();
			existUniqueBorrowParameter = false;
			uniqueParameters = null;

			if (ReferenceObject == null)
			{
				return values;
			}

			uniqueParameters = ReferenceObject.Class.UniqueIndex?.Parameters;
			if (uniqueParameters != null && Reference.ParameterGroup.HasHierarchy)
			{
				ParameterInfo parentParmeterinfo = Reference.ParameterGroup[SystemParameterType.Parent];

				// Если родитель будет новым, то дочерние объекты тоже будут новыми (определение уникального индекса одинаковое), нет смысле проверять
				var existParentParameter = uniqueParameters.FirstOrDefault(p => p.Info == parentParmeterinfo) != null;
				if (isNewParentObject && existParentParameter)
				{
					uniqueParameters = null;
				}
			}

			if (uniqueParameters != null)
			{
				// With no override and outside prototype mode, the map stays empty and the flag
				// false, which CalculateStatus reads as "the object itself is the match".
				if (_parameters != null && _parameters.Count > 0 || ReferenceObject.Reference.PrototypeMode)
				{
					foreach (var uniqueParameter in uniqueParameters)
					{
						bool exist = false;
						object value;

						// The revision name is not taken from overrides. A new name is generated
						// by the class rule from the existing revision names of the same logical
						// object, and exist stays false for it.
						if (uniqueParameter.Info.SystemType == SystemParameterType.RevisionName)
						{
							var existingRevisionNames = Reference.GetExistingRevisionNames(ReferenceObject.SystemFields.LogicalObjectGuid);
							value = ReferenceObject.Class.RevisionNamingRule.GetNewRevisionName(existingRevisionNames, ReferenceObject.SystemFields.RevisionName,
								forLevel: null);
						}
						else
						{
							value = GetValue(uniqueParameter.Info, out exist);
						}

						values.Add(uniqueParameter.Info.Guid, value);

						if (exist || ReferenceObject.Reference.PrototypeMode)
						{
							existUniqueBorrowParameter = true;
						}
					}
				}
			}

			return values;
		}

		/// <summary>
		/// Добавить параметр
		/// </summary>
		/// <param name="parameter">Параметр</param>
		/// <param name="fromValue">Значение до изменения</param>
		/// <param name="toValue">Значение после изменения</param>
		/// <param name="onlySetValue">не рассчитывать значение с учетом from/to: устанавливать как есть</param>
		public void AddObjectParameter(ParameterInfo parameter, object fromValue, object toValue, bool onlySetValue = false)
		{
			if (parameter == null)
			{
				throw new ArgumentNullException(nameof(parameter));
			}

			// Hierarchy-group parameters belong to the link, so a node without a link ignores
			// them.
			if (parameter.Group == Reference.ParameterGroup.HierarchyGroup && ComplexLink == null)
			{
				return;
			}

			if (_parameters == null)
			{
				_parameters = new List<BorrowParameterObject>();
			}

			var structureParameter = new BorrowParameterObject(parameter);
			// List.IndexOf matches by BorrowParameterObject equality. When an entry is found, its
			// previous ToValue becomes the base for the new value, so repeated calls build on each
			// other.
			int index = _parameters.IndexOf(structureParameter);
			object toValue1;

			if (index >= 0)
			{
				structureParameter = _parameters[index];
				toValue1 = structureParameter.ToValue;
			}
			else
			{
				// For a new entry, the base value is read from the link for hierarchy-group
				// parameters and from the object otherwise.
				var parameterToValue = parameter.Group == Reference.ParameterGroup.HierarchyGroup && ComplexLink != null
					? ComplexLink.ParameterValues.GetParameter(parameter.Id)
					: ReferenceObject.ParameterValues.GetParameter(parameter.Id);

				if (parameterToValue == null)
				{
					return;
				}

				toValue1 = parameterToValue.Value;

				structureParameter.OriginalValue = toValue1;
				_parameters.Add(structureParameter);

				// True when every override is a hierarchy-group (link) parameter; computed when a
				// new entry is added.
				ExistEqualsOnlyLinkParameters = _parameters.FirstOrDefault(p => p.Parameter.Group != Reference.ParameterGroup.HierarchyGroup) == null;
			}

			structureParameter.FromValue = fromValue;
			structureParameter.ToValue = toValue;

			if (!onlySetValue)
			{
				// Unless onlySetValue is set, the stored ToValue is replaced by GetNewValue
				// applied to the previous value.
				structureParameter.ToValue = structureParameter.GetNewValue(toValue1);
			}

			// Example: original 10, set to 12, later set back to 10: the entry is removed and no
			// change is recorded.
			if (Equals(structureParameter.ToValue, structureParameter.OriginalValue))
			{
				_parameters.Remove(structureParameter);
				ExistEqualsParameters = _parameters.Count > 0;
			}
			else
			{
				if (!Equals(structureParameter.ToValue, toValue1) && !ExistEqualsParameters)
				{
					ExistEqualsParameters = true;
				}
			}

			// An override that makes the object match an existing one (status not New) is
			// discarded.
			CalculateStatus();
			if (_status != BorrowObjectStatus.New)
			{
				_parameters.Remove(structureParameter);
				ExistEqualsParameters = _parameters.Count > 0;
			}

			UpdateHasChildren();
			// Children depend on this node's status, so descendants and linked objects are
			// recalculated; this node was already calculated just above.
			CalculateStatusRecursive(this, calculateItemStatus: false);
		}

		/// <summary>
		/// Добавить параметр
		/// </summary>
		/// <param name="parameter">Параметр</param>
		/// <param name="fromValue">Значение до изменения</param>
		/// <param name="toValue">Значение после изменения</param>
		/// <param name="onlySetValue">не рассчитывать значение с учетом from/to: устанавливать как есть</param>
		internal static void AddObjectParameterRecursive(BorrowObject root, ParameterInfo parameter, object fromValue, object toValue, bool onlySetValue = false)
		{
			root.AddObjectParameter(parameter, fromValue, toValue, onlySetValue);

			if (root._children.IsNullOrEmpty())
			{
				return;
			}

			foreach (var child in root._children.Where(x => x as BorrowLinkedObject == null))
			{
				AddObjectParameterRecursive(child, parameter, fromValue, toValue, onlySetValue);
			}
		}

		public object GetValue(ParameterInfo parameter)
		{
			return GetValue(parameter, null, out _);
		}

		public object GetValue(ParameterInfo parameter, object currentValue)
		{
			return GetValue(parameter, currentValue, out _);
		}

		/// <summary>
		/// Получить значение параметра
		/// </summary>
		/// <param name="parameter">Параметр</param>
		/// <param name="exist">Существует ли не current value из BorrowParameters</param>
		/// <returns></returns>
		public object GetValue(ParameterInfo parameter, out bool exist)
		{
			return GetValue(parameter, null, out exist);
		}

		/// <summary>
		/// Resolution order: an override (exist is true), then the supplied currentValue, then the
		/// value read from the object through a reference path. Hierarchy-group parameters give
		/// null when the node has no link. Extended string parameters return an empty string
		/// instead of null.
		/// </summary>
		private object GetValue(ParameterInfo parameter, object currentValue, out bool exist)
		{
			exist = false;
			if (parameter == null || ReferenceObject == null)
			{
				throw new ArgumentNullException(nameof(parameter));
			}

			if (parameter.Group == Reference.ParameterGroup.HierarchyGroup && ComplexLink == null)
			{
				return null;
			}

			var index = _parameters?.IndexOf(new BorrowParameterObject(parameter)) ?? -1;
			if (index >= 0)
			{
				exist = true;
				return _parameters[index].ToValue;
			}

			if (currentValue != null)
			{
				return currentValue;
			}

			// The path is rooted at the parameter's own group for hierarchy tables and at its
			// reference group otherwise.
			ReferencePath path = new(parameter.Group.IsHierarchyTable ? parameter.Group : parameter.Group.ReferenceGroup);
			path.AddParameter(parameter);
			var value = ReferenceObject.GetObjectValue(path) as ParameterObjectValue;

			var stringParameter = parameter.IsExtended && parameter.Type.IsString;

			if (value == null)
			{
				if (!stringParameter)
				{
					return null;
				}

				return string.Empty;
			}

			if (stringParameter)
			{
				return value.Value ?? string.Empty;
			}

			return value.Value;
		}

		/// <summary>
		/// Поиск у параметра
		/// </summary>
		/// <param name="parameter"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		public bool FindChanged(ParameterInfo parameter, object fromValue, out BorrowParameterObject resParameter)
		{
			resParameter = new BorrowParameterObject(parameter)
			{
				FromValue = fromValue,
				ToValue = null
			};

			var value = GetValue(resParameter.Parameter);
			var toValue = resParameter.GetNewValue(value);

			return !Equals(value, toValue);
		}

		/// <summary>
		/// Equality and hash code depend on ComplexLink, so this changes both.
		/// </summary>
		internal void AttachNewLink(ComplexHierarchyLink link)
		{
			ComplexLink = link;
			OnNewLinkAttached();
		}

		/// <summary>
		/// Empty hook for derived classes, called after a new link is attached.
		/// </summary>
		protected virtual void OnNewLinkAttached()
		{
			
		}

		public static bool operator ==(BorrowObject key1, BorrowObject key2)
		{
			// Static object.Equals handles null operands and then calls the overridden Equals.
			return Equals(key1, key2);
		}

		public static bool operator !=(BorrowObject key1, BorrowObject key2)
		{
			return !(key1 == key2);
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as BorrowObject);
		}

		public override int GetHashCode()
		{
			unchecked
			{
				// XOR of the object and link hashes, with null parts counting as 0; these are the
				// same two members Equals compares.
				return (ReferenceObject == null ? 0 : ReferenceObject.GetHashCode()) ^
				       (ComplexLink == null ? 0 : ComplexLink.GetHashCode());
			}
		}

		public bool Equals(BorrowObject other)
		{
			if (!Equals(other, null))
			{
				// Equal when both ReferenceObject and ComplexLink match by their == operators.
				return ReferenceObject == other.ReferenceObject && ComplexLink == other.ComplexLink;
			}

			return base.Equals(other);
		}
	}
}
