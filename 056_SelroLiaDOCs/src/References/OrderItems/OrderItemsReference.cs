using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.OrderItems
{
	/// <summary>
	/// Состав заказов: позиции, на которые ссылается заказ (его связь «Состав заказа»).
	/// </summary>
	public class OrderItemsReference : SpecialReference<OrderItemObject>
	{
		/// <summary>
		/// Фабрика, которая будет создавать ссылки на OrderItemsReference.
		/// </summary>
		public class Factory : SpecialReferenceFactory<OrderItemsReference, OrderItemsTypes>
		{
			internal Factory()
			{
			}

			public override OrderItemsReference CreateReference(ParameterGroup masterGroup)
			{
				return new OrderItemsReference(masterGroup);
			}

			public override OrderItemsTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new OrderItemsTypes(masterGroup);
			}
		}

		/// <summary>
		/// Guid справочника OrderItemsReference (идентификатор этой сборки, см. README).
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("06ec392d-030b-57c6-a1a4-d484209f108d");

		public OrderItemsReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private OrderItemsReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public new OrderItemsTypes Classes => (OrderItemsTypes)base.Classes;

		protected override OrderItemObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return classObject is OrderItemsType ? new OrderItemObject(this) : null;
		}
	}
}
