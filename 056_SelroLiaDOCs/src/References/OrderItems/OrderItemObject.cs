using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.OrderItems
{
	/// <summary>
	/// Позиция состава заказа.
	/// </summary>
	public class OrderItemObject : SpecialReferenceObject<OrderItemsReference>
	{
		public class FieldKeys
		{
			/// <summary>
			/// Стоимость позиции (сумма стоимостей позиций - стоимость заказа).
			/// </summary>
			public static readonly Guid Cost = new Guid("48739e52-23d0-5ab0-8871-bc66cd29bc19");
		}

		internal OrderItemObject(OrderItemsReference reference) : base(reference)
		{
		}

		public new OrderItemsType Class => (OrderItemsType)base.Class;

		/// <summary>
		/// Стоимость позиции (сумма стоимостей позиций - стоимость заказа).
		/// </summary>
		public DoubleParameter Cost => (DoubleParameter)this[FieldKeys.Cost];
	}
}
