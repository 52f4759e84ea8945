/*
 * Class tree for classifier actions; every node is built as a ProductsClassifierActionsType, and
 * ActionType looks up the one key class by its Guid.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public class ProductsClassifierActionsTypes : SpecialClassTree<ProductsClassifierActionsType>
	{
		internal ProductsClassifierActionsTypes(ParameterGroup group)
			: base(group)
		{
		}

		public ProductsClassifierActionsType ActionType => Find(Keys.ActionType);

		/// <summary>
		/// Ignores the Guid: every node shares one concrete type.
		/// </summary>
		protected override ProductsClassifierActionsType CreateClassObject(Guid classGuid)
		{
			return new ProductsClassifierActionsType(this);
		}

		public class Keys
		{
			public Keys()
			{
			}

			public static readonly Guid ActionType = new Guid("c95bb7bf-117c-46e2-be1d-d7c0cc0ccb73");
		}
	}
}
