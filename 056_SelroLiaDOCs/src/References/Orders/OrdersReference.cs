/*
 * Typed reference for orders, bound to the fixed ReferenceId. It is created either from a server
 * connection or, through the nested Factory, from a master parameter group; the Factory also
 * builds the OrdersTypes class tree. When an object is needed for a class,
 * CreateReferenceObjectForClass picks ExternalOrderObject, InternalOrderObject or plain
 * OrderObject based on that class's inheritance flags.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.References.Departments;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Utils;
using SelroLia.DOCs.Utils.Drawing;
using SelroLia.DOCs.Model.Notifications;

using SelroLia.DOCs.References.ExternalOrders; // Подключаем пространство имен внешних заказов
using SelroLia.DOCs.References.InternalOrders; // Подключаем пространство имен внутренних заказов

namespace SelroLia.DOCs.References.Orders
{
	/// <summary>
	/// Фабрика для создания ссылки Заказы
	/// </summary>
	public class OrdersReference : SpecialReference<OrderObject>
	{
		public OrdersReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private OrdersReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public new OrdersTypes Classes { get { return (OrdersTypes)base.Classes; } }
		/// <summary>
		/// Identifies the reference; the connection constructor passes it to the base.
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("55dc667d-20a2-495a-b587-57de425477aa");

		/// <summary>
		/// Фабрика для создания объектов типизированной вложенной ссылки Заказы
		/// </summary>
		public class Factory : SpecialReferenceFactory<OrdersReference, OrdersTypes>
		{
			/// <summary>
			/// The internal constructor limits creation of the factory to this assembly.
			/// </summary>
			internal Factory()
			{
			}

			public override OrdersReference CreateReference(ParameterGroup masterGroup)
			{
				return new OrdersReference(masterGroup);
			}

			public override OrdersTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new OrdersTypes(masterGroup);
			}
		}

		/// <summary>
		/// External is tested before internal, so a class that inherits both gets an
		/// ExternalOrderObject. A class that is not an OrdersType yields null, and both special
		/// objects are OrderObject subtypes, as the return type requires.
		/// </summary>
		override protected OrderObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			OrdersType ordersType = classObject as OrdersType;

			if (ordersType == null)
				return null;

			if (ordersType.IsExternalOrderObject)
				return new ExternalOrderObject(this);

			if (ordersType.IsInternalOrderObject)
				return new InternalOrderObject(this);

			return new OrderObject(this);
		}

	}
}// SelroLia.DOCs.References.Orders
