/*
 * Class tree for classifier options. Every node is built as a ProductsClassifierOptionsType, and
 * Option finds the key class whose Guid the IsOption flag also checks.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public class ProductsClassifierOptionsTypes : SpecialClassTree<ProductsClassifierOptionsType>
	{
		internal ProductsClassifierOptionsTypes(ParameterGroup group)
			: base(group)
		{
		}

		public ProductsClassifierOptionsType Option => Find( Keys.Option );

		/// <summary>
		/// The Guid is ignored; class identity is kept by the base tree.
		/// </summary>
		protected override ProductsClassifierOptionsType CreateClassObject(Guid classGuid)
		{
			return new ProductsClassifierOptionsType(this);
		}

		public class Keys
		{
			public Keys()
			{
			}

			public static readonly Guid Option = new Guid("b13d23e3-23c6-4c66-8941-0c91973f98d8");
		}
	}
}
