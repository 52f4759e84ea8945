using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.ProgressBar;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References
{
	/// <summary>
	/// Класс, содержащий контекст копирования.
	/// </summary>
	public class CopyReferenceObjectsContext : ICloneable
	{
		private Dictionary<string, object> _parameters;

		/// <summary>
		/// Событие о необходимости выбрать родителя для связанного прототипа.
		/// </summary>
		public event EventHandler<LinkedPrototypeParentEventArgs> NeedLinkedPrototypeParent;
		/// <summary>
		/// Событие об обработке объекта, который будет скопирован.
		/// </summary>
		public event EventHandler<CopyObjectEventArgs> CopyObject;

		/// <summary>
		/// Событие о ходе операции.
		/// </summary>
		public event EventHandler<ProcessEventArgs> Process;

		/// <summary>
		/// Pairs of source and copy, recorded only while not copying a linked prototype; a null
		/// copy means the source was skipped and is later returned as null by CopyLinkedPrototype.
		/// </summary>
		private readonly List<KeyValuePair<ReferenceObject, ReferenceObject>> _sourceCopies = new List<KeyValuePair<ReferenceObject, ReferenceObject>>();
	
		/// <summary>
		/// Значение, показывающее, нужно ли перезагружать дочерние объекты источника копирования.
		/// </summary>
		public bool ReloadSourceChildren { get; set; } = true;

		/// <summary>
		/// Создает новый контекст.
		/// </summary>
		public CopyReferenceObjectsContext()
		{
		}

		/// <summary>
		/// Создает новый контекст на основе существующего.
		/// </summary>
		/// <param name="source">Исходный контекст.</param>
		public CopyReferenceObjectsContext(CopyReferenceObjectsContext source)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}

			// Copies settings and event subscribers but not the source/copy pairs, the Linked flag
			// or CopySet, so a clone starts with an empty copy history.
			ParentObject = source.ParentObject;

			CopyChildren = source.CopyChildren;
			CopyLinkedPrototypes = source.CopyLinkedPrototypes;
			LinkPermanentCharacteristicsOnCopy = source.LinkPermanentCharacteristicsOnCopy;

			NomenclatureHierarchyLink = source.NomenclatureHierarchyLink;

			if (source.Skip != null)
			{
				// Skip is copied into a new set so changes to the clone's skip list never reach
				// the source context.
				Skip = new HashSet<Guid>(source.Skip);
			}

			NeedLinkedPrototypeParent = source.NeedLinkedPrototypeParent;
			CopyObject = source.CopyObject;

			// The parameter dictionary is copied shallowly: keys and references are new, the
			// values themselves are shared.
			_parameters = source._parameters == null ? null : new Dictionary<string, object>(source._parameters);
		}

		/// <summary>
		/// Создает новый контекст с заданным перечнем пропускаемых параметров.
		/// </summary>
		public CopyReferenceObjectsContext(IEnumerable<Guid> skip)
		{
			if (skip != null)
			{
				Skip = new HashSet<Guid>(skip.Distinct());
			}
		}

		internal CopyReferenceObjectsContext(CopyReferenceObjectsContext source, bool forceCreateSkip)
			: this(source)
		{
			// Uses the non-short-circuit &, which gives the same result here because both operands
			// are plain bool values.
			if (Skip == null & forceCreateSkip)
			{
				Skip = new HashSet<Guid>();
			}
		}

		/// <summary>
		/// Возвращает или задает объект, который является родительским для копируемого объекта.
		/// </summary>
		public ReferenceObject ParentObject { get; set; }
		
		/// <summary>
		/// Возвращает или задает значение, показывающее, являются ли копируемые дочерние элементы.
		/// </summary>
		public bool CopyChildren { get; set; }
		/// <summary>
		/// Возвращает или задает значение, показывающее, копируются ли подключаемые прототипы.
		/// </summary>
		public bool CopyLinkedPrototypes { get; set; }

		/// <summary>
		/// Возвращает или задает значение, показывающее, что при копировании будут отсоединены копии объектов, скопированных по признаку "является линейной комбинацией характеристик".
		/// </summary>
		public bool LinkPermanentCharacteristicsOnCopy { get; set; }

		/// <summary>
		/// Возвращает или задает объект, хранящий информацию об иерархической связи источников копирования с копиями, созданными на основе иерархической номенклатуры.
		/// </summary>
		public NomenclatureHierarchyLink NomenclatureHierarchyLink { get; set; }

		/// <summary>
		/// Guids of the objects the copy started from; kept in <see cref="Parameters"/> under this name.
		/// </summary>
		public Guid[] SourceObjects => Parameters.TryGetValue(nameof(SourceObjects), out object ids) ? ids as Guid[] : null;

		/// <summary>
		/// Возвращает перечень параметров, значения которых пропускаются при копировании объектов.
		/// </summary>
		public Dictionary<string, object> Parameters
		{
			get
			{
				if (_parameters == null)
				{
					_parameters = new Dictionary<string, object>();
				}

				return _parameters;
			}
		}

		internal HashSet<Guid> Skip { get; }

		internal bool Linked { get; private set; }

		internal ReferenceObjectCopySet CopySet { get; set; }

		internal static ClassObject GetClassObject(ClassObject classObject, Reference destReference)
		{
			return destReference.GetActualClassObject(classObject, false);
		}

		internal void OnCopied(List<(ReferenceObject Source, ReferenceObject Copy)> objectsMap)
		{
			// A null or empty map is a no-op, so nothing is added to CopySet or to the recorded
			// pairs.
			if (objectsMap.IsNullOrEmpty())
			{
				return;
			}

			List<ReferenceObject> copiedObjects = objectsMap.Where(x => x.Copy != null).Select(x => x.Copy).ToList();
			if (!copiedObjects.IsNullOrEmpty())
			{
				// Copies are added in packs of at most 3000; for example 7000 copies go in as
				// packs of 3000, 3000 and 1000.
				foreach (IReadOnlyList<ReferenceObject> pack in copiedObjects.SplitBySegments(3000))
				{
					try
					{
						if (pack.Count == 1)
						{
							CopySet.Add(pack[0]);
						}
						else
						{
							CopySet.AddRange(pack);
						}
					}
					catch
					{
						// If adding a pack fails, only that pack's objects still in the changing
						// state have their edits cancelled before the exception is rethrown; packs
						// already added stay in CopySet.
						pack.Where(x => x.Changing).ForEach(x => x.CancelChanges());

						throw;
					}
				}
			}

			// Pairs made while copying a linked prototype are not recorded, so links are copied
			// only for the top-level copy operation.
			if (!Linked)
			{
				objectsMap.ForEach(x => _sourceCopies.Add(new KeyValuePair<ReferenceObject, ReferenceObject>(x.Source, x.Copy)));
			}
		}

		internal void OnSourceCopied()
		{
			// Links of the sources are loaded in one batch per class before any links are copied;
			// skipped sources (null copy) are left out.
			foreach (var ros in _sourceCopies.Where(pair => pair.Value != null).Select(pair => pair.Key).GroupBy(ro => ro.Class))
			{
				var ls = new LoadSettings(ros.Key.MainGroup);
				ros.Key.FillLoadSettings(ls, this);
				ReferenceObjectLinks.Fill(ros.TakeArray(), null, ls, new List<int>(), true, false);
			}

			foreach (KeyValuePair<ReferenceObject, ReferenceObject> pair in _sourceCopies)
			{
				if (pair.Value != null)
				{
					pair.Key.CopyLinks(pair.Value, this, false);
				}
			}
		}

		/// <summary>
		/// Определяет, нужно ли пропустить копирование указанного параметра.
		/// </summary>
		/// <param name="info">Параметр.</param>
		/// <returns>True - параметр нужно пропустить, False - нужно копировать.</returns>
		public bool SkipCopy(ParameterInfo info)
		{
			// A parameter is skipped when either its own Guid or its group's Guid is in Skip; with
			// no Skip set nothing is skipped.
			return Skip != null && (Skip.Contains(info.Guid) || Skip.Contains(info.Group.Guid));
		}

		/// <summary>
		/// Определяет, нужно ли пропустить копирование указанной группы параметров.
		/// </summary>
		/// <param name="group">Группа.</param>
		/// <returns>True - параметр нужно пропустить, False - нужно копировать.</returns>
		public bool SkipCopy(ParameterGroup group)
		{
			return Skip != null && Skip.Contains(group.Guid);
		}

		internal ReferenceObject CopyLinkedPrototype(Reference destReference, ReferenceObject prototype)
		{
			// Only objects marked as prototypes may be copied this way; anything else throws.
			if (!prototype._baseObject.ObjectInfo.Prototype)
			{
				throw new InvalidOperationException();
			}

			// A prototype already handled in this operation is not copied again: a skipped one
			// yields null, otherwise the recorded copy is mapped to the target reference.
			var pair = _sourceCopies.FirstOrDefault(copy => copy.Key == prototype);
			if (pair.Key != null)
			{
				if (pair.Value == null)
				{
					return null;
				}

				return pair.Value.CopyTo(destReference, false);
			}

			ReferenceObject parent = null;

			bool needSetDefaultValue = false;
			object defaultValue = null;
			// A parent is chosen only for simple hierarchies; in other cases the copy is made
			// without a parent.
			if (prototype.Reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
			{
				if (NeedLinkedPrototypeParent == null)
				{
					// Without a handler the prototype keeps its own parent, but only when it and
					// the target reference are in the same prototype mode.
					if (prototype.IsPrototype == destReference.PrototypeMode)
					{
						parent = prototype.Parent;
					}
				}
				else
				{
					var args = new LinkedPrototypeParentEventArgs(prototype, destReference);
					NeedLinkedPrototypeParent(this, args);
					// Throws CancelCopyException when the handler set Abort.
					args.CheckAbort();

					if (args.Parent != null)
					{
						// A parent chosen by the handler must match the target reference's
						// prototype mode.
						if (destReference.PrototypeMode != args.Parent.IsPrototype)
						{
							throw new InvalidOperationException();
						}

						parent = args.Parent.CopyTo(destReference, false);
					}

					defaultValue = args.DefaultPrototypeParameterValue;
					if (defaultValue != null)
					{
						needSetDefaultValue = true;
					}
				}
			}

			// The flags are saved and restored in finally so a nested copy of a linked prototype
			// cannot leave Linked set or child and prototype copying turned off in the outer
			// context.
			bool oldLinked = this.Linked;
			bool oldCopyLinkedPrototypes = CopyLinkedPrototypes;
			bool oldCopyChildren = CopyChildren;

			try
			{
				this.Linked = true;
				// A linked prototype is copied alone, without its children or further linked
				// prototypes.
				CopyLinkedPrototypes = CopyChildren = false;

				var copy = destReference.Copy(prototype, this, parent, true, false);
				if (needSetDefaultValue)
				{
					// The handler's default value, when not null, goes into the default visible
					// parameter of the copy.
					copy[copy.Reference.ParameterGroup.DefaultVisibleParameter].Value = defaultValue;
				}

				return copy;
			}
			finally
			{
				Linked = oldLinked;
				CopyLinkedPrototypes = oldCopyLinkedPrototypes;
				CopyChildren = oldCopyChildren;
			}
		}

		internal CopyObjectEventArgs RaiseCopyObject(ReferenceObject sourceObject, ComplexHierarchyLink hierarchyLink, Reference destReference, CopyObjectEventArgs.CopyAction defaultAction)
		{
			// The class defaults to the target reference's actual class for the source; handlers
			// may change Action, class, existing object or values.
			CopyObjectEventArgs e = new CopyObjectEventArgs(sourceObject, hierarchyLink, GetClassObject(sourceObject.Class, destReference), Linked, destReference)
			{
				Action = defaultAction
			};
			CopyObject?.Invoke(this, e);
			return e;
		}

		/// <summary>
		/// Генерирует событие <see cref="Process"/>.
		/// </summary>
		/// <param name="message">Текст сообщения.</param> 
		/// <param name="args">Массив объектов аргументов форматируемого сообщения.</param>
		public void RaiseProcess(string message, params object[] args)
		{
			// The message is a composite format string filled with args.
			Process?.Invoke(this, new ProcessEventArgs(string.Format(message, args)));
		}

		/// <summary>
		/// Клонирует объект текущего контекста.
		/// </summary>
		public virtual CopyReferenceObjectsContext Clone()
		{
			return new CopyReferenceObjectsContext(this);
		}

		object ICloneable.Clone()
		{
			return Clone();
		}

		/// <summary>
		/// Thrown by CheckAbort when a handler sets Abort.
		/// </summary>
		internal class CancelCopyException : Exception
		{
			public CancelCopyException()
			{
			}
		}
	}
}
