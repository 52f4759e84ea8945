/*
 * Class tree for products applicability, with shortcuts to four key classes looked up by Guid. The
 * base tree calls CreateClassObject to build every node as a ProductsApplicabilityType owned by
 * this tree. Callers then tell kinds apart through that type's flags, which reuse the same Keys
 * Guids.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public class ProductsApplicabilityTypes : SpecialClassTree<ProductsApplicabilityType>
	{
		internal ProductsApplicabilityTypes(ParameterGroup group) : base(group)
		{
		}

		public ProductsApplicabilityType Interval => Find(Keys.Interval);

		public ProductsApplicabilityType Conditions => Find(Keys.Conditions);

		public ProductsApplicabilityType BaseApplicability => Find(Keys.BaseApplicability);

		public ProductsApplicabilityType ModifiedApplicability => Find(Keys.ModifiedApplicability);

		/// <summary>
		/// The Guid is not used here: every class gets the same concrete type, and what sets
		/// classes apart is read later from their inheritance.
		/// </summary>
		protected override ProductsApplicabilityType CreateClassObject(Guid classGuid)
		{
			return new ProductsApplicabilityType(this);
		}

		/// <summary>
		/// Guids of the key classes, shared by the shortcut properties above and by the flags on
		/// ProductsApplicabilityType.
		/// </summary>
		public class Keys
		{
			public Keys()
			{
			}

			public static readonly Guid Interval = new Guid("ba4ae630-7644-401f-9768-d1d63b6ebff3");
			public static readonly Guid Conditions = new Guid("d0ab63c1-3629-403e-b559-098895bf618e");
			public static readonly Guid BaseApplicability = new Guid("c5826d50-3c86-456d-bb94-7fb3344206af");
			public static readonly Guid ModifiedApplicability = new Guid("188ca49f-e3ec-4a27-83bd-9a9615498cd5");
		}
	}
}
