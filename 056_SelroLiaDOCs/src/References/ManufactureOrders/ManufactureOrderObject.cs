/*
 * Object of the manufacture orders reference; it adds only a typed view of its class to the
 * special reference object base.
 */
using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.ManufactureOrders
{
	/// <summary>
	/// Заказ на производство.
	/// </summary>
	public class ManufactureOrderObject : SpecialReferenceObject<ManufactureOrdersReference>
	{
		internal ManufactureOrderObject(ManufactureOrdersReference reference) : base(reference)
		{
		}

		/// <summary>
		/// The cast holds because the reference creates order objects only for
		/// ManufactureOrdersType classes.
		/// </summary>
		public new ManufactureOrdersType Class => (ManufactureOrdersType)base.Class;
	}
}
