/*
 * Class tree for the orders reference. OrdersTypes looks up the three system classes by fixed GUID
 * keys and makes every class node an OrdersType. Each OrdersType reports, through IsInherit,
 * whether it inherits from each system class, and OrdersReference uses those flags to choose which
 * object type to create.
 */
using System;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Localization;
using SelroLia.DOCs.Utils;
using SelroLia.DOCs.Utils.Drawing;
using SelroLia.DOCs.Model.Access;

namespace SelroLia.DOCs.References.Orders
{
	public class OrdersTypes : SpecialClassTree<OrdersType>
	{
		internal OrdersTypes(ParameterGroup group) : base(group)
		{
		}

		#region Ключи для системных типов

		public class Keys
		{
			public static readonly Guid OrderObject = new Guid("76f70f75-f199-419f-9f58-329034fd40d8");
			public static readonly Guid InternalOrderObject = new Guid("25ee23e1-3eb1-4ad7-aa83-cb21abd62b32");
			public static readonly Guid ExternalOrderObject = new Guid("446288b4-03c6-40d8-909f-ec763fb43cec");
		}

		#endregion

		/// <summary>
		/// Each property runs Find with its key on every access rather than caching the result.
		/// </summary>
		public OrdersType OrderObject { get { return this.Find(Keys.OrderObject); } }
		public OrdersType InternalOrderObject { get { return this.Find(Keys.InternalOrderObject); } }
		public OrdersType ExternalOrderObject { get { return this.Find(Keys.ExternalOrderObject); } }

		/// <summary>
		/// classGuid is ignored: every class in this tree becomes an OrdersType, which is what the
		/// OrdersType casts in OrdersReference and OrderObject rely on.
		/// </summary>
		protected override OrdersType CreateClassObject(Guid classGuid)
		{
			return new OrdersType(this);
		}
	}

	public class OrdersType : ClassObject
	{
		internal OrdersType(OrdersTypes owner) : base(owner)
		{
		}

		/// <summary>
		/// The owning tree, typed as OrdersTypes.
		/// </summary>
		public new OrdersTypes Classes { get { return (OrdersTypes)base.Classes; } }

		/// <summary>
		/// Each flag tests inheritance from one system class key; OrdersReference checks
		/// IsExternalOrderObject and then IsInternalOrderObject.
		/// </summary>
		public bool IsOrderObject { get { return IsInherit(OrdersTypes.Keys.OrderObject); } }
		public bool IsInternalOrderObject { get { return IsInherit(OrdersTypes.Keys.InternalOrderObject); } }
		public bool IsExternalOrderObject { get { return IsInherit(OrdersTypes.Keys.ExternalOrderObject); } }
	}
}// SelroLia.DOCs.References.Orders
