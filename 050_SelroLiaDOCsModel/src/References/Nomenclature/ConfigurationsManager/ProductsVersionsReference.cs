using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.ConfigurationsManager
{
	/// <summary>
	/// Справочник версий изделий.
	/// </summary>
	public class ProductsVersionsReference : SpecialReference<ProductsVersionsReferenceObject>
	{
		/// <summary>
		/// Код справочника свой для этой сборки (UUID версии 5 от имени поля).
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("b1750f68-f71d-5168-b13f-584120160da0");

		public ProductsVersionsReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		private ProductsVersionsReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		protected override ProductsVersionsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new ProductsVersionsReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<ProductsVersionsReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override ProductsVersionsReference CreateReference(ParameterGroup masterGroup)
			{
				return new ProductsVersionsReference(masterGroup);
			}

			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				// The reference's classes need no types of their own.
				return null;
			}
		}
	}

	/// <summary>
	/// Версия изделия.
	/// </summary>
	public class ProductsVersionsReferenceObject : SpecialReferenceObject<ProductsVersionsReference>
	{
		internal ProductsVersionsReferenceObject(ProductsVersionsReference reference)
			: base(reference)
		{
		}
	}
}
