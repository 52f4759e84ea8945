using System;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

// ReSharper disable once CheckNamespace
namespace SelroLia.DOCs.References.ManufactureRoute
{
	/// <summary>
	/// Маршрут позиции производства: узлы маршрута (подразделение, штучное и подготовительное время, ресурсы).
	/// </summary>
	public class ManufactureRouteReference : SpecialReference<RouteNodeObject>
	{
		/// <summary>
		/// Фабрика, которая будет создавать ссылки на ManufactureRouteReference.
		/// </summary>
		public class Factory : SpecialReferenceFactory<ManufactureRouteReference, ManufactureRouteTypes>
		{
			internal Factory()
			{
			}

			public override ManufactureRouteReference CreateReference(ParameterGroup masterGroup)
			{
				return new ManufactureRouteReference(masterGroup);
			}

			public override ManufactureRouteTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new ManufactureRouteTypes(masterGroup);
			}
		}

		/// <summary>
		/// Guid справочника ManufactureRouteReference (идентификатор этой сборки, см. README).
		/// </summary>
		public static readonly Guid ReferenceId = new Guid("015fd5e6-0e12-5152-b720-6d40c69921ed");

		private ManufactureRouteReference(ParameterGroup masterGroup) : base(masterGroup)
		{
		}

		public new ManufactureRouteTypes Classes => (ManufactureRouteTypes)base.Classes;

		protected override RouteNodeObject CreateReferenceObjectForClass(ClassObject classObject)
		{
			return classObject is ManufactureRouteType ? new RouteNodeObject(this) : null;
		}
	}
}
