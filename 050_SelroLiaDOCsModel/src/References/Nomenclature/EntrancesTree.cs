/*
 * Wraps the nomenclature entrances tree with typed views: the constructor loads the tree at once,
 * the entrance and relation factories make every node an EntranceObject and every link an
 * EntranceRelation, and the public properties filter the base collections down to those types.
 * When structures are included, loading also builds one nested tree per product structure in
 * parallel. Those trees go into a list of this class's own, apart from the base class's list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.References.ProductStructure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	[Obsolete("Use NomenclatureObjectEntrancesTree")]
	public class EntrancesTree : NomenclatureObjectEntrancesTree
	{
		private List<KeyValuePair<ProductStructureReferenceObject, EntrancesTree>> _structuresEntrances;
		
		internal EntrancesTree(
			NomenclatureObject nomenclatureObject,
			bool includeStructures,
			bool expandEndProducts,
			ProductStructureReferenceObject productStructure)
				: base(nomenclatureObject, includeStructures, expandEndProducts, productStructure)
		{
			// Loading at construction means the nested trees built in LoadAdditionalEntrances are
			// ready without a separate Load call.
			Load();
		}

		public IEnumerable<EntranceObject> Objects => AllObjects.OfType<EntranceObject>();
		public new IEnumerable<EntranceObject> RootObjects => base.RootObjects.OfType<EntranceObject>();
		/// <summary>
		/// Creates an empty list on first read, so callers get an empty sequence rather than null
		/// when structures are off or loading has not filled it.
		/// </summary>
		public IEnumerable<KeyValuePair<ProductStructureReferenceObject, EntrancesTree>> StructuresEntrances => _structuresEntrances ?? (_structuresEntrances = new List<KeyValuePair<ProductStructureReferenceObject, EntrancesTree>>());

		protected override ReferenceObjectEntrance CreateEntranceObject(ReferenceObject referenceObject) => new EntranceObject(referenceObject as NomenclatureReferenceObject, this);

		#region nomenclature structure objects expansion

		protected override void LoadAdditionalEntrances()
		{
			_structuresEntrances = null;
			if (!IncludeStructures || MainObject == null)
				return;

			var productStructures = new ProductStructureReference(MainObject.Reference.Connection).GetEntrances(MainObject).ToArray();
			_structuresEntrances = new List<KeyValuePair<ProductStructureReferenceObject, EntrancesTree>>(productStructures.Length);

			// Entries are added as each structure finishes, so list order need not match the order
			// GetEntrances returned; the lock guards List.Add, which is not safe for concurrent
			// writers.
			productStructures.AsParallel().ForAll(structure =>
			{
				var nomenclatureObject = GetNomenclatureObjectInProductStructure(structure);

				if (nomenclatureObject != null)
				{
					var linkedProductStructure = GetLinkedProductStructure(structure);
					// Nested trees are built with structures and end products off, so the
					// expansion goes only one level deep.
					var entrancesTree = new EntrancesTree(nomenclatureObject, false, false, linkedProductStructure);

					lock (((ICollection)_structuresEntrances).SyncRoot)
					{
						var entrances = new KeyValuePair<ProductStructureReferenceObject, EntrancesTree>(structure, entrancesTree);
						_structuresEntrances.Add(entrances);
					}
				}
			});
		}

		#endregion

		public class EntranceObject : ReferenceObjectEntrance
		{
			public EntranceObject(NomenclatureReferenceObject @object, EntrancesTree owner) : base(@object, owner)
			{
			}

			public new EntrancesTree Owner => base.Owner as EntrancesTree;
			public new IEnumerable<EntranceRelation> Children => base.Children.OfType<EntranceRelation>();
			public new IEnumerable<EntranceObject> GetDirectEntrances() => base.GetDirectEntrances().OfType<EntranceObject>();

			protected override EntranceObjectRelation CreateEntranceRelation(ReferenceObjectEntrance child, ComplexHierarchyLink link, double amount) => new EntranceRelation(link as NomenclatureHierarchyLink, child as EntranceObject, amount);
		}

		public class EntranceRelation : EntranceObjectRelation
		{
			internal EntranceRelation(NomenclatureHierarchyLink link, EntranceObject child, double amount) : base(link, child, amount)
			{
			}

			public new EntranceObject Child => base.Child as EntranceObject;
			public new NomenclatureHierarchyLink ComplexLink => base.ComplexLink as NomenclatureHierarchyLink;
		}
	}
}
