/*
 * Builds the tree of places where a nomenclature object is used, on top of the generic reference
 * entrances tree. Two flags shape it: end-of-product objects are skipped unless expansion is on,
 * and with structures included each product structure holding the object gets its own nested tree.
 * Changing a flag through its setter reloads the whole tree, and ProductStructure makes the
 * product's own entrance a root. The static helpers follow a structure's link to its nomenclature
 * reference to find the object and the linked structure.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.References.ProductStructure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public class NomenclatureObjectEntrancesTree : ReferenceObjectEntrancesTree
	{
		private bool _includeStructures;
		private bool _expandEndProducts;
		List<KeyValuePair<ProductStructureReferenceObject, NomenclatureObjectEntrancesTree>> _structuresEntrances;

		/// <summary>
		/// The constructor does not load; callers must call Load or Reload before reading the tree.
		/// </summary>
		public NomenclatureObjectEntrancesTree(NomenclatureObject nomenclatureObject, bool includeStructures, bool expandEndProducts, ProductStructureReferenceObject productStructure)
			: base(nomenclatureObject)
		{
			_includeStructures = includeStructures;
			_expandEndProducts = expandEndProducts;
			ProductStructure = productStructure;
		}

		public new NomenclatureObject MainObject => base.MainObject as NomenclatureObject;
		public ProductStructureReferenceObject ProductStructure { get; set; }
		public IEnumerable<KeyValuePair<ProductStructureReferenceObject, NomenclatureObjectEntrancesTree>> StructuresEntrances => _structuresEntrances ?? (_structuresEntrances = new List<KeyValuePair<ProductStructureReferenceObject, NomenclatureObjectEntrancesTree>>());

		public bool IncludeStructures
		{
			get { return _includeStructures; }
			// Reloads only on a real change; setting both flags this way loads twice, which
			// Reload(bool, bool) avoids by writing the fields and loading once.
			set
			{
				if (_includeStructures == value)
					return;

				_includeStructures = value;
				Load();
			}
		}
		public bool ExpandEndProducts
		{
			get { return _expandEndProducts; }
			set
			{
				if (_expandEndProducts == value)
					return;

				_expandEndProducts = value;
				Load();
			}
		}

		public void Reload(bool includeStructures, bool expandEndProducts)
		{
			_includeStructures = includeStructures;
			_expandEndProducts = expandEndProducts;

			Reload();
		}

		protected override bool IsValidObject(ReferenceObject obj)
		{
			if (!base.IsValidObject(obj))
				return false;

			// Objects that are not NomenclatureObject pass this check; only end-of-product
			// nomenclature objects are cut when ExpandEndProducts is false.
			if (obj is NomenclatureObject no && no.IsEndOfProduct && !ExpandEndProducts)
				return false;
			
			return true;
		}

		protected override double GetHierarchyLinkAmount(ComplexHierarchyLink hierarchyLink)
		{
			var amount = (hierarchyLink as NomenclatureHierarchyLink)?.Amount;

			// A NomenclatureHierarchyLink with Amount 3 gives 3; any other link type makes the
			// cast null and falls back to the base amount.
			return amount == null ? base.GetHierarchyLinkAmount(hierarchyLink) : amount;
		}

		protected override void ProcessParents(ReferenceObjectEntrance node, IEnumerable<ComplexHierarchyLink> parents)
		{
			// входжение продукта в свое же ET считается корнем
			if (ProductStructure != null && node.Object == ProductStructure.NomenclatureObject)
				Roots[node.Object.SystemFields.Guid] = node;
			
			// Roots is keyed by Guid, so repeat visits overwrite one entry; parents are still
			// processed afterwards.
			base.ProcessParents(node, parents);
		}

		#region nomenclature structure objects expansion

		protected override void LoadAdditionalEntrances()
		{
			// Clears the previous results first so a reload with structures off leaves no stale
			// subtrees.
			_structuresEntrances = null;
			if (!IncludeStructures || MainObject == null)
				return;

			var productStructures = new ProductStructureReference(MainObject.Reference.Connection)
				.GetEntrances(MainObject).ToArray();

			_structuresEntrances = new List<KeyValuePair<ProductStructureReferenceObject, NomenclatureObjectEntrancesTree>>(productStructures.Length);

			productStructures.AsParallel().ForAll(structure =>
			{
				var nomenclatureObject = GetNomenclatureObjectInProductStructure(structure);

				if (nomenclatureObject == null) 
					return;
				
				var linkedProductStructure = GetLinkedProductStructure(structure);
				var entrancesTree = new NomenclatureObjectEntrancesTree(nomenclatureObject, false, false,
					linkedProductStructure);
				// Explicit Load is needed because this constructor, unlike the subclass's, does
				// not load.
				entrancesTree.Load();

				lock (((ICollection)_structuresEntrances).SyncRoot)
				{
					var entrances = new KeyValuePair<ProductStructureReferenceObject, NomenclatureObjectEntrancesTree>(structure,
						entrancesTree);
					_structuresEntrances.Add(entrances);
				}
			});
		}

		#endregion

		/// <summary>
		/// Looks up the main object by its id in the nomenclature reference linked to the
		/// structure, loading recursively beneath the structure's nomenclature object; returns null
		/// when there is no linked reference or no match.
		/// </summary>
		protected NomenclatureObject GetNomenclatureObjectInProductStructure(ProductStructureReferenceObject productStructure)
		{
			var nomenclatureReference = GetLinkedNomenclatureReference(productStructure);
			if (nomenclatureReference == null)
				return null;

			using (var filter = new Filter(nomenclatureReference.ParameterGroup))
			{
				filter.Terms.AddTerm(nomenclatureReference.ParameterGroup.Parameters.Find(SystemParameterType.ObjectId),
					ComparisonOperator.Equal, MainObject.SystemFields.Id);

				return nomenclatureReference.CreateLoader(filter,
					productStructure.NomenclatureObject, null).RecursiveLoad().OfType<NomenclatureObject>().FirstOrDefault();
			}
		}

		protected static ProductStructureReferenceObject GetLinkedProductStructure(ProductStructureReferenceObject productStructure)
		{
			var nomenclatureReference = GetLinkedNomenclatureReference(productStructure);

			// The != true test treats a missing reference and an unlinked one alike.
			if (nomenclatureReference?.LinkedToProductStructure != true)
				return null;

			return nomenclatureReference.LinkInfo.MasterObject as ProductStructureReferenceObject;
		}

		protected static NomenclatureReference GetLinkedNomenclatureReference(ProductStructureReferenceObject productStructure)
		{
			var link = productStructure.Links.ToOne.Find(ProductStructureReferenceObject.RelationKeys.PSToNomenclatureLink);

			if (link?.LinkedObject == null)
				return null;

			// A direct cast, so a link reference of another type throws rather than yielding null.
			return (NomenclatureReference)link.LinkReference;
		}
	}
}
