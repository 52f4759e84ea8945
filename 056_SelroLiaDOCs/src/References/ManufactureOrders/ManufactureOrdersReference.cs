/*
 * Manufacture orders reference: opened for a server connection under its fixed ReferenceId, or
 * built by its Factory from a parameter group. The Factory also builds the matching
 * ManufactureOrdersTypes class tree, so the reference and its classes come from one master group.
 */
using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.ManufactureOrders
{
	/// <summary>
	/// Заказы на производство.
	/// </summary>
	public class ManufactureOrdersReference : SpecialReference<ManufactureOrderObject>
	{
		/// <summary>
		/// Фабрика, которая будет создавать ссылки на ManufactureOrdersReference.
		/// </summary>
		public class Factory : SpecialReferenceFactory<ManufactureOrdersReference, ManufactureOrdersTypes>
		{
			/// <summary>
			/// Internal, so the factory can be created only within this assembly.
			/// </summary>
			internal Factory()
			{
			}

			public override ManufactureOrdersReference CreateReference(ParameterGroup masterGroup)
			{
				return new ManufactureOrdersReference(masterGroup);
			}

			public override ManufactureOrdersTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ManufactureOrdersTypes(masterGroup);
			}
		}

		/// <summary>
		/// Guid справочника ManufactureOrdersReference (идентификатор этой сборки, см. README).
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("e720a43e-1005-5d7c-8e1a-140d662d51b9");

		/// <summary>
		/// Opens the reference for the given connection by its fixed ReferenceId.
		/// </summary>
		public ManufactureOrdersReference(ServerConnection connection) : base(connection, ReferenceId)
		{
		}

		private ManufactureOrdersReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public new ManufactureOrdersTypes Classes => (ManufactureOrdersTypes)base.Classes;

		/// <summary>
		/// Any class that is not a ManufactureOrdersType gets null, so no order object is made for
		/// it.
		/// </summary>
		protected override ManufactureOrderObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return classObject is ManufactureOrdersType ? new ManufactureOrderObject(this) : null;
		}
	}
}
