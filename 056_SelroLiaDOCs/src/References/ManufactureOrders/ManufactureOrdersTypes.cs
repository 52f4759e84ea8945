/*
 * Class tree of the manufacture orders reference together with its class type.
 */
using System;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ManufactureOrders
{
	public class ManufactureOrdersTypes : SpecialClassTree<ManufactureOrdersType>
	{
		internal ManufactureOrdersTypes(ParameterGroup group) : base(group)
		{
		}

		/// <summary>
		/// The GUID is not used, so all classes of the tree share one type.
		/// </summary>
		protected override ManufactureOrdersType CreateClassObject(Guid classGuid)
		{
			return new ManufactureOrdersType(this);
		}
	}

	public class ManufactureOrdersType : ClassObject
	{
		internal ManufactureOrdersType(ManufactureOrdersTypes owner) : base(owner)
		{
		}

		/// <summary>
		/// Returns the base class tree cast to the orders tree.
		/// </summary>
		public new ManufactureOrdersTypes Classes => (ManufactureOrdersTypes)base.Classes;
	}
}
