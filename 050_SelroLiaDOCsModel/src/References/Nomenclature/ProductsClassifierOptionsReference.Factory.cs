/*
 * Reference holding products classifier option entries. The nested Factory creates both the
 * reference and its class tree from one master group. The base calls CreateReferenceObjectForClass
 * for each class, and every ProductsClassifierOptionsType yields the same kind of entry.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public class ProductsClassifierOptionsReference : SpecialReference<ProductsClassifierOptionsReferenceObject>
	{
		private ProductsClassifierOptionsReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		public new ProductsClassifierOptionsTypes Classes => (ProductsClassifierOptionsTypes)base.Classes;

		/// <summary>
		/// A class that is not a ProductsClassifierOptionsType gives null rather than an exception.
		/// Option and non-option classes both produce a ProductsClassifierOptionsReferenceObject.
		/// </summary>
		protected override ProductsClassifierOptionsReferenceObject CreateReferenceObjectForClass( ClassObject classObject )
		{
            var classItem = classObject as ProductsClassifierOptionsType;
			if ( classItem == null )
				return null;

			var isOptGrp = classItem.IsOption;
			
			return new ProductsClassifierOptionsReferenceObject(this);
		}

		#region Factory

		/// <summary>
		/// Reached only inside this assembly because its constructor is internal.
		/// </summary>
		public class Factory : SpecialReferenceFactory<ProductsClassifierOptionsReference, ProductsClassifierOptionsTypes>
		{
			internal Factory()
			{
			}

			public override ProductsClassifierOptionsReference CreateReference( ParameterGroup masterGroup )
			{
				return new ProductsClassifierOptionsReference(masterGroup);
			}

			public override ProductsClassifierOptionsTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new ProductsClassifierOptionsTypes(masterGroup);
			}
		}

		#endregion
	}
}
