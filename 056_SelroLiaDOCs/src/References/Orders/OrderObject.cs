/*
 * Represents one order record whose attributes and links are reached through fixed GUID keys, and
 * keeps its three cost fields consistent. When DeliveryCost or OrderCost changes, a negative value
 * is put back to the old one; otherwise TotalCost is set to their sum and listeners are told
 * through ParameterChanged. OrderCost itself is recomputed as the sum of the linked order items'
 * Cost, both when the order-items link changes and just before saving. A reentrancy flag stops the
 * nested parameter changes made during that handling from running the same logic again.
 */
using System;
using System.Linq;

using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Utils;
using SelroLia.DOCs.Utils.Drawing;
using SelroLia.DOCs.Model.References.Links;
namespace SelroLia.DOCs.References.Orders
{
	/// <summary>
	/// Встроенный объект ссылки Заказы
	/// </summary>
	public class OrderObject : SpecialReferenceObject<OrdersReference>
	{
		#region Ключи для атрибутов и связей объектов

		/// <summary>
		/// GUID keys for the order's attributes; the typed properties further down read parameters
		/// through these.
		/// </summary>
		public class FieldKeys
		{
			public FieldKeys() { } // класс остался публичным для обеспечения совместимости
			public static readonly Guid Name = new Guid("11191ddc-d69c-4727-a7c9-db9e82ee1e78"); // Название
			public static readonly Guid Code = new Guid("037f30a2-c8dc-4a7c-8ebc-d7cc88573b44"); // Код
			public static readonly Guid Comment = new Guid("189cb001-4d9e-47c5-ae2d-84ac5b559f25"); // Комментарий
			public static readonly Guid Date = new Guid("6ea61c89-bfa3-460e-8652-d37bd524d663"); // Дата
			public static readonly Guid Priority = new Guid("344d0dcf-0c04-4472-9cd1-48649e967aa1"); // Приоритет
			public static readonly Guid Status = new Guid("916e008b-ffda-4844-b803-a67006adc880"); // Статус
			public static readonly Guid TotalCost = new Guid("63995b46-a8e4-4dea-8d3c-6de2a2aa3f02"); // Общая стоимость
			public static readonly Guid DeliveryMethod = new Guid("973d2119-2d84-40fe-9ba8-60079df08ea5"); // Способ доставки
			public static readonly Guid OrderCost = new Guid("7024e66c-b044-480e-b829-4b685b5de037"); // Стоимость заказа
			public static readonly Guid DeliveryCost = new Guid("4cbddefe-a6d0-41f8-b709-ab096bb37665"); // Стоиомсть доставки
		}

		/// <summary>
		/// GUID keys for the order's links; only OrderItemsLink is used in this class, by
		/// OrderItems, the add/remove helpers and OnLinkChanged.
		/// </summary>
		public class RelationKeys
		{
			public RelationKeys() { } // класс остался публичным для обеспечения совместимости
			public static readonly Guid OrderItemsLink = new Guid("148fe1c1-5dd5-4319-bc15-72b471783a9c"); // Состав заказа
			/// <summary>
			/// Ассоциация Отдел.Заказ.
			/// </summary>
			public static readonly Guid OrderDepartmentLink = new Guid("d028e67c-deaa-4cf4-b330-59a9ee2c705b"); // Отдел.Заказ

			/// <summary>
			/// Ассоциация Организация.Заказ.
			/// </summary>
			public static readonly Guid OrderOrganizationLink = new Guid("902dc4be-b07d-42b5-abd0-17fa321eebac"); // Организация.Заказ

			/// <summary>
			/// Ассоциация Заказ.Контракт.
			/// </summary>
			public static readonly Guid OrderContractLink = new Guid("31e800d8-0483-4e39-92c8-db557419a8ab"); // Заказ.Контракт
		}

		#endregion

		internal OrderObject(OrdersReference reference) : base(reference)
		{
		}

		public event ParameterChangedEventHandler ParameterChanged;

		/// <summary>
		/// Passes the parameter's ParameterInfo to subscribers; the null check skips the call when
		/// nobody has subscribed.
		/// </summary>
		protected void RaiseParameterChanged(Parameter parameter)
		{
			if (ParameterChanged != null)
				ParameterChanged(this, new ParameterChangedEventArgs(parameter.ParameterInfo));
		}

		/// <summary>
		/// Set for the whole time OnParameterChanged is handling a cost change, so any nested call
		/// made during that time returns at once.
		/// </summary>
		private bool _parameterChanging = false;

		protected override void OnParameterChanged(Parameter p, Object oldValue)
		{
			// The base handling runs first, for every parameter, before the cost-only filtering
			// below.
			base.OnParameterChanged(p, oldValue);

			if (p == null || p.ParameterInfo == null)
				return;

			// Only the two cost inputs go further; changes to TotalCost or to any other attribute
			// end here.
			if (p.ParameterInfo.Guid != FieldKeys.DeliveryCost && p.ParameterInfo.Guid != FieldKeys.OrderCost)
				return;

			if (_parameterChanging)
				return;

			_parameterChanging = true;

			try
			{
				// The negated test also rejects NaN, since NaN >= 0 is false. For example,
				// DeliveryCost set to -5 is reverted to its old value, while 150 with an OrderCost
				// of 1000 gives a TotalCost of 1150.
				if (!((double)p.Value >= 0))
				{
					p.Value = oldValue;
					RaiseParameterChanged(p);
				}
				else
				{
					TotalCost.Value = DeliveryCost.Value + OrderCost.Value;
					RaiseParameterChanged(TotalCost);
				}
			}
			finally
			{
				// Cleared in finally so that an exception during the update does not leave later
				// cost changes ignored.
				_parameterChanging = false;
			}
		}

		/// <summary>
		/// Any change to the order-items link, whether an item is added or removed, makes OrderCost
		/// follow the current item set.
		/// </summary>
		protected override void OnLinkChanged(LinkInfo link, ReferenceObject addedObject, ReferenceObject removedObject)
		{
			base.OnLinkChanged(link, addedObject, removedObject);

			if (link.LinkGroup.Guid == RelationKeys.OrderItemsLink)
				UpdateOrderCost();
		}

		/// <summary>
		/// Recomputes OrderCost before the base save, so the saved value matches the items linked
		/// at that moment.
		/// </summary>
		protected override bool OnSaving()
		{
			UpdateOrderCost();

			return base.OnSaving();
		}

		/// <summary>
		/// Each item is cast to OrderItemObject and its Cost is summed, so an order with no items
		/// gets 0. The value is assigned only when the sum differs, which leaves the parameter
		/// untouched when nothing changed.
		/// </summary>
		public void UpdateOrderCost()
		{
			double orderCost = OrderItems.Sum(oi => (double)(oi as SelroLia.DOCs.References.OrderItems.OrderItemObject).Cost);

			if (OrderCost.Value != orderCost)
				OrderCost.Value = orderCost;
		}

		/// <summary>
		/// Typed view of the object's class; the cast expects the class to be an OrdersType.
		/// </summary>
		public new OrdersType Class { get { return (OrdersType)base.Class; } }

		// Разделяемые атрибуты

		public StringParameter Name { get { return (StringParameter)this[FieldKeys.Name]; } }
		/// <summary>
		/// Like Name above, each property fetches the parameter stored under its FieldKeys entry
		/// and casts it to the expected parameter type.
		/// </summary>
		public StringParameter Code { get { return (StringParameter)this[FieldKeys.Code]; } }
		public StringParameter Comment { get { return (StringParameter)this[FieldKeys.Comment]; } }
		public DateTimeParameter Date { get { return (DateTimeParameter)this[FieldKeys.Date]; } }
		public Int32Parameter Priority { get { return (Int32Parameter)this[FieldKeys.Priority]; } }
		public Int32Parameter Status { get { return (Int32Parameter)this[FieldKeys.Status]; } }
		public DoubleParameter TotalCost { get { return (DoubleParameter)this[FieldKeys.TotalCost]; } }
		public StringParameter DeliveryMethod { get { return (StringParameter)this[FieldKeys.DeliveryMethod]; } }
		public DoubleParameter OrderCost { get { return (DoubleParameter)this[FieldKeys.OrderCost]; } }
		public DoubleParameter DeliveryCost { get { return (DoubleParameter)this[FieldKeys.DeliveryCost]; } }

		// Разделяемые связи

		/// <summary>
		///  Состав заказа
		/// </summary>
		public ReferenceObjectCollection OrderItems
		{
			// The to-many link's objects under OrderItemsLink; UpdateOrderCost sums over this
			// collection.
			get { return Links.ToMany[RelationKeys.OrderItemsLink].Objects; }
		}

		/// <summary>
		/// Adds and removes objects on the same link that OnLinkChanged watches.
		/// </summary>
		public ReferenceObject AddOrderItemsLink(ReferenceObject newLinkedObject)
		{
			return AddLinkedObject(RelationKeys.OrderItemsLink, newLinkedObject);
		}

		public Boolean RemoveOrderItemsLink(ReferenceObject linkedObject)
		{
			return RemoveLinkedObject(RelationKeys.OrderItemsLink, linkedObject);
		}
		
	}
}// SelroLia.DOCs.References.Orders
