/*
 * Defines the product design numbers reference and the type of its objects. The reference is
 * opened either from a server connection with the fixed ReferenceId or, through the nested
 * Factory, from a master parameter group. In both cases every object it creates is a plain
 * ProductsDesignNumbersReferenceObject with no fields of its own, and the factory supplies no
 * class tree.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.Nomenclature.ConfigurationsManager
{
	/// <summary>
	/// Справочник конструкторских номеров изделий.
	/// </summary>
	public class ProductsDesignNumbersReference : SpecialReference<ProductsDesignNumbersReferenceObject>
	{
		/// <summary>
		/// The id is taken from SystemParameterGroups, so the connection constructor and that table
		/// always agree on it.
		/// </summary>
		public static readonly Guid ReferenceId = SystemParameterGroups.ProductDesignNumbers;

		public ProductsDesignNumbersReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		/// <summary>
		/// Private, so code outside this class reaches this path only through the nested Factory.
		/// </summary>
		private ProductsDesignNumbersReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>
		/// The classObject argument is ignored: every class yields the same object type, bound to
		/// this reference.
		/// </summary>
		protected override ProductsDesignNumbersReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new ProductsDesignNumbersReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<ProductsDesignNumbersReference, ClassTree>
		{
			/// <summary>
			/// The internal constructor keeps Factory instances inside this assembly.
			/// </summary>
			internal Factory()
			{
			}

			public override ProductsDesignNumbersReference CreateReference(ParameterGroup masterGroup)
			{
				return new ProductsDesignNumbersReference(masterGroup);
			}

			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				// The reference's classes need no types of their own.
				return null;
			}
		}
	}

	/// <summary>
	/// Конструкторский номер изделия.
	/// </summary>
	public class ProductsDesignNumbersReferenceObject : SpecialReferenceObject<ProductsDesignNumbersReference>
	{
		/// <summary>
		/// Internal, so only this assembly creates design numbers, as CreateReferenceObjectForClass
		/// above does.
		/// </summary>
		internal ProductsDesignNumbersReferenceObject(ProductsDesignNumbersReference reference)
			: base(reference)
		{
		}
	}
}
