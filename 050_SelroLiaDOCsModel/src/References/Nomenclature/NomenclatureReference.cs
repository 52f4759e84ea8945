/*
 * Provides the nomenclature reference. It raises change events for objects and hierarchy links,
 * and LockEventRaising can suppress them for the lifetime of a scope. It finds nomenclature
 * objects created from objects of other references and can create new ones from such objects. The
 * link used for these searches comes from the synchronization settings for the object's
 * nomenclature type. Searches exist for one object or for many; the batch form groups objects by
 * link and runs one query per group, in both sync and async versions.
 * CreateReferenceObjectForClass picks the concrete object class for a type, and Factory builds the
 * reference and its type tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProductStructure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	using Messages = SelroLia.DOCs.Resources.Strings.Messages;

	/// <summary>
	/// Справочник "Номенклатура".
	/// </summary>
	public class NomenclatureReference : SpecialReference<NomenclatureReferenceObject>
	{
		public NomenclatureReference(ServerConnection connection) : base(connection, SystemParameterGroups.Nomenclature)
		{
		}

		private NomenclatureReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		/// <summary>
		/// Возвращает дерево видов справочника (только для чтения).
		/// </summary>
		public new NomenclatureTypes Classes => (NomenclatureTypes)base.Classes;

		/// <summary>
		/// Справочник открыт по связи "Деталь ПС" из объекта структуры изделия.
		/// </summary>
		public bool LinkedToProductStructure => LinkInfo?.LinkGroup.Guid == ProductStructureReferenceObject.RelationKeys.PSToNomenclatureLink;

		/// <summary>
		/// Отключает событие <see cref="NomenclatureObjectChanged"/> (см. <see cref="LockEventRaising"/>).
		/// </summary>
		public bool DisableEventNomenclatureObjectChanged { get; set; }

		/// <summary>
		/// Отключает событие <see cref="NomenclatureHierarchyLinkChanged"/> (см. <see cref="LockEventRaising"/>).
		/// </summary>
		public bool DisableEventNomenclatureHierarchyLinkChanged { get; set; }

		/// <summary>
		/// Происходит после сохранения или удаления объекта номенклатуры.
		/// </summary>
		public event EventHandler<NomenclatureObjectChangedEventArgs> NomenclatureObjectChanged;

		/// <summary>
		/// Происходит после удаления или обновления связи состава.
		/// </summary>
		public event EventHandler<NomenclatureHierarchyLinkChangedEventArgs> NomenclatureHierarchyLinkChanged;

		/// <summary>
		/// Skips raising while the disable flag is set, and does nothing when there are no
		/// subscribers.
		/// </summary>
		internal void RaiseNomenclatureObjectChanged(NomenclatureObjectChangedEventArgs args)
		{
			if (!DisableEventNomenclatureObjectChanged)
				NomenclatureObjectChanged?.Invoke(this, args);
		}

		internal void RaiseNomenclatureHierarchyLinkChanged(NomenclatureHierarchyLinkChangedEventArgs args)
		{
			if (!DisableEventNomenclatureHierarchyLinkChanged)
				NomenclatureHierarchyLinkChanged?.Invoke(this, args);
		}

		/// <summary>
		/// Создает объект номенклатуры, связанный с заданным объектом, вида, созданного на основе класса этого объекта.
		/// Параметры объекта номенклатуры заполняются по правилам синхронизации вида.
		/// </summary>
		/// <param name="linkedObject">Подключаемый объект.</param>
		/// <param name="parentObject">Родительский объект номенклатуры или <c>null</c>.</param>
		/// <returns>Сохраненный объект номенклатуры.</returns>
		[Obsolete("Use direct link to reference if exists")]
		public NomenclatureObject CreateNomenclatureObject(ReferenceObject linkedObject, NomenclatureObject parentObject)
		{
			if (linkedObject == null)
				throw new ArgumentNullException(nameof(linkedObject));

			// The class of the linked object decides the nomenclature type; a class with no linked
			// type cannot be turned into a nomenclature object.
			var type = linkedObject.Class.LinkedNomenclatureType;
			if (type == null)
				throw new InvalidOperationException(String.Format(Messages.ObjectsNotLinkedToOtherReference, linkedObject.Class));

			// An object already linked to a nomenclature item gets no second one.
			if (FindByLinkedObject(linkedObject) != null)
				throw new InvalidOperationException(String.Format(Messages.UnableToCreateNomenclatureObject, linkedObject));

			// The new object starts in edit mode under the given parent. The block below sets the
			// link, copies one parameter value for each synchronization rule of the type, and
			// commits with EndChanges.
			var nomenclatureObject = (NomenclatureObject)CreateReferenceObject(parentObject, type);
			try
			{
				nomenclatureObject.LinkedObject = linkedObject;
				foreach (var rule in type.Rules)
					nomenclatureObject[rule.NomenclatureParameter].Value = linkedObject[rule.ReferenceParameter].Value;

				nomenclatureObject.EndChanges();
			}
			catch
			{
				// On any failure, the object is taken out of edit mode only if it is still
				// editing, so a failure after EndChanges does not cancel committed work. The
				// original exception is then rethrown with its stack intact.
				if (nomenclatureObject.Changing)
					nomenclatureObject.CancelChanges();
				throw;
			}

			return nomenclatureObject;
		}

		/// <summary>
		/// Находит объект номенклатуры, связанный с заданным объектом.
		/// </summary>
		/// <returns>Объект номенклатуры или <c>null</c>, если связанного объекта нет.</returns>
		[Obsolete("Use direct link to reference if exists")]
		public NomenclatureObject FindByLinkedObject(ReferenceObject linkedObject)
		{
			if (linkedObject == null)
				throw new ArgumentNullException(nameof(linkedObject));

			// A null link group means the object's class has no nomenclature type or the
			// synchronization settings give no link; in that case the method returns null without
			// running a query.
			var linkGroup = GetLinkGroupToLinkedReference(linkedObject.Class.LinkedNomenclatureType);
			if (linkGroup == null)
				return null;

			using (var filter = new Filter(ParameterGroup))
			{
				// Matches nomenclature objects whose object across linkGroup has the linked
				// object's Id; if several match, the first one wins.
				filter.Terms.AddTerm(SystemParameterType.ObjectId, ComparisonOperator.Equal, linkedObject.Id, linkGroup);
				return Find(filter).OfType<NomenclatureObject>().FirstOrDefault();
			}
		}

		[Obsolete("Use direct link to reference if exists")]
		public async ValueTask<NomenclatureObject> FindByLinkedObjectAsync(ReferenceObject linkedObject, CancellationToken token = default)
		{
			if (linkedObject == null)
				throw new ArgumentNullException(nameof(linkedObject));

			var linkGroup = GetLinkGroupToLinkedReference(linkedObject.Class.LinkedNomenclatureType);
			if (linkGroup == null)
				return null;

			using (var filter = new Filter(ParameterGroup))
			{
				filter.Terms.AddTerm(SystemParameterType.ObjectId, ComparisonOperator.Equal, linkedObject.Id, linkGroup);
				// Same lookup as FindByLinkedObject; ConfigureAwait(false) lets the continuation
				// run without returning to the caller's context.
				return (await FindAsync(filter, token: token).ConfigureAwait(false)).OfType<NomenclatureObject>().FirstOrDefault();
			}
		}

		/// <summary>
		/// Находит объекты номенклатуры, связанные с заданными объектами: одним запросом на каждую связь со связанным справочником.
		/// </summary>
		/// <returns>Объекты номенклатуры по уникальным идентификаторам связанных объектов; объекты без связанной номенклатуры в словарь не входят.</returns>
		[Obsolete("Use direct link to reference if exists")]
		public Dictionary<Guid, NomenclatureObject> FindByLinkedObjects(IEnumerable<ReferenceObject> linkedObjects)
		{
			var result = new Dictionary<Guid, NomenclatureObject>();
			// Runs one IsOneOf query per link group. For example, five objects whose types map to
			// two links cause two queries; objects with no link are left out of every query.
			foreach (var group in GroupByLinkGroup(linkedObjects))
			{
				using (var filter = new Filter(ParameterGroup))
				{
					filter.Terms.AddTerm(SystemParameterType.ObjectId, ComparisonOperator.IsOneOf, group.Select(o => o.Id).ToList(), group.Key);
					AddFound(result, group, Find(filter));
				}
			}

			return result;
		}

		[Obsolete("Use direct link to reference if exists")]
		public async ValueTask<Dictionary<Guid, NomenclatureObject>> FindByLinkedObjectsAsync(IEnumerable<ReferenceObject> linkedObjects, CancellationToken token = default)
		{
			var result = new Dictionary<Guid, NomenclatureObject>();
			foreach (var group in GroupByLinkGroup(linkedObjects))
			{
				using (var filter = new Filter(ParameterGroup))
				{
					filter.Terms.AddTerm(SystemParameterType.ObjectId, ComparisonOperator.IsOneOf, group.Select(o => o.Id).ToList(), group.Key);
					AddFound(result, group, await FindAsync(filter, token: token).ConfigureAwait(false));
				}
			}

			return result;
		}

		private List<IGrouping<ParameterGroup, ReferenceObject>> GroupByLinkGroup(IEnumerable<ReferenceObject> linkedObjects)
		{
			if (linkedObjects == null)
				throw new ArgumentNullException(nameof(linkedObjects));

			// Null objects and objects without a link group are dropped. ToList evaluates the
			// grouping once, so each object's link group is resolved only once.
			return linkedObjects
				.Where(o => o != null)
				.Select(o => new { Object = o, LinkGroup = GetLinkGroupToLinkedReference(o.Class.LinkedNomenclatureType) })
				.Where(o => o.LinkGroup != null)
				.GroupBy(o => o.LinkGroup, o => o.Object)
				.ToList();
		}

		/// <summary>
		/// Keeps only found objects whose LinkedObject is one of the queried objects and keys them
		/// by that object's Guid; if two found objects share a linked object, the later one
		/// overwrites the earlier. Contains scans the group linearly for each found object.
		/// </summary>
		private static void AddFound(Dictionary<Guid, NomenclatureObject> result, IEnumerable<ReferenceObject> linkedObjects, List<ReferenceObject> found)
		{
			foreach (var nomenclatureObject in found.OfType<NomenclatureObject>())
			{
				var linkedObject = nomenclatureObject.LinkedObject;
				if (linkedObject != null && linkedObjects.Contains(linkedObject))
					result[linkedObject.Guid] = nomenclatureObject;
			}
		}

		/// <summary>
		/// Связь справочника с объектами, на основе которых созданы объекты вида <paramref name="type"/>.
		/// </summary>
		private ParameterGroup GetLinkGroupToLinkedReference(NomenclatureType type)
		{
			if (type == null)
				return null;

			// A missing synchronization service and an empty guid both lead to null, so callers
			// see one "no link" case.
			var linkGuid = Connection.References.NomParametersSynchro?.GetLinkGuidToLinkedReference(type.Guid) ?? Guid.Empty;
			return linkGuid == Guid.Empty ? null : ParameterGroup.FindRelation(linkGuid);
		}

		/// <summary>
		/// Создает объект справочника по виду: папку, документ, спецификацию, материал или объект номенклатуры.
		/// </summary>
		protected override NomenclatureReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			// The checks run in a fixed order and the first true flag wins; for example, a type
			// marked both as document and as material becomes a Document. A class that is not a
			// NomenclatureType yields null.
			if (!(classObject is NomenclatureType type))
				return null;

			if (type.IsFolder)
				return new FolderObject(this);

			if (type.IsBillOfMaterials)
				return new BillOfMaterials(this);

			if (type.IsDocument)
				return new Document(this);

			if (type.IsMaterialObject)
				return new MaterialObject(this);

			return new NomenclatureObject(this);
		}

		/// <summary>
		/// Фабрика <see cref="NomenclatureReference" />.
		/// </summary>
		public class Factory : SpecialReferenceFactory<NomenclatureReference, NomenclatureTypes>
		{
			internal Factory()
			{
			}

			public override NomenclatureReference CreateReference(ParameterGroup masterGroup)
			{
				return new NomenclatureReference(masterGroup);
			}

			public override NomenclatureTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new NomenclatureTypes(masterGroup);
			}
		}
	}

	[Obsolete("Not used")]
	public class InheritNomenclatureType : NomenclatureType
	{
		internal InheritNomenclatureType(NomenclatureTypes owner, ClassObject linkedClass, NomenclatureType baseClass) : base(owner)
		{
		}
	}

	public class MaterialObject : NomenclatureObject
	{
		internal MaterialObject(NomenclatureReference reference) : base(reference)
		{
		}
	}

	public class FolderObject : NomenclatureReferenceObject
	{
		internal FolderObject(NomenclatureReference reference) : base(reference)
		{
		}
	}

	/// <summary>
	/// Disables both nomenclature events when created and enables them again when disposed;
	/// intended for a using block around bulk changes.
	/// </summary>
	public class LockEventRaising : IDisposable
	{
		private readonly NomenclatureReference _nomenclatureReference;

		public LockEventRaising(NomenclatureReference nomenclatureReference)
		{
			_nomenclatureReference = nomenclatureReference;
			nomenclatureReference.DisableEventNomenclatureHierarchyLinkChanged = true;
			nomenclatureReference.DisableEventNomenclatureObjectChanged = true;
		}

		private bool _disposed;
		public void Dispose()
		{
			if (_disposed)
				return;

			// Sets both flags to false, not to the values they held before the constructor ran.
			_nomenclatureReference.DisableEventNomenclatureHierarchyLinkChanged = false;
			_nomenclatureReference.DisableEventNomenclatureObjectChanged = false;

			// Set after the flags are cleared, so a second Dispose call returns early and changes
			// nothing.
			_disposed = true;

			GC.SuppressFinalize(this);
		}
	}
}
