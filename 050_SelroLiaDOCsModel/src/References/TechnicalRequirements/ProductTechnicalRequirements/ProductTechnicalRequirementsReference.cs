/*
 * Gives the product technical requirements reference its own ReferenceId and makes every record a
 * ProductTechnicalRequirementsReferenceObject. It can be opened over a server connection, or built
 * by the nested Factory from a master parameter group, in which case no class tree is supplied.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References.TechnicalRequirements.ProductTechnicalRequirements
{
	/// <summary>
	/// Справочник технических требований изделий.
	/// </summary>
	public class ProductTechnicalRequirementsReference : SpecialReference<ProductTechnicalRequirementsReferenceObject>
	{
		/// <summary>
		/// Код справочника свой для этой сборки (UUID версии 5 от имени поля).
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("f5772bc2-8d7d-5ab2-80bc-935966b7849b");

		/// <summary>
		/// Opens the reference over a connection and passes ReferenceId to the base as this
		/// reference's id.
		/// </summary>
		public ProductTechnicalRequirementsReference(ServerConnection connection)
			: base(connection, ReferenceId)
		{
		}

		/// <summary>
		/// Private, so of the shown code only the nested Factory calls it.
		/// </summary>
		private ProductTechnicalRequirementsReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{
		}

		/// <summary>
		/// The class object is never read, so every class, or none, gives the same record type.
		/// </summary>
		protected override ProductTechnicalRequirementsReferenceObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return new ProductTechnicalRequirementsReferenceObject(this);
		}

		public class Factory : SpecialReferenceFactory<ProductTechnicalRequirementsReference, ClassTree>
		{
			internal Factory()
			{
			}

			public override ProductTechnicalRequirementsReference CreateReference(ParameterGroup masterGroup)
			{
				return new ProductTechnicalRequirementsReference(masterGroup);
			}

			/// <summary>
			/// Returns null, not a tree of its own type.
			/// </summary>
			public override ClassTree CreateClassTree(ParameterGroup masterGroup)
			{
				// The reference's classes need no types of their own.
				return null;
			}
		}
	}

	/// <summary>
	/// Техническое требование изделия.
	/// </summary>
	public class ProductTechnicalRequirementsReferenceObject : SpecialReferenceObject<ProductTechnicalRequirementsReference>
	{
		/// <summary>
		/// Internal, so records are created inside this assembly, here by
		/// CreateReferenceObjectForClass.
		/// </summary>
		internal ProductTechnicalRequirementsReferenceObject(ProductTechnicalRequirementsReference reference)
			: base(reference)
		{
		}
	}
}
