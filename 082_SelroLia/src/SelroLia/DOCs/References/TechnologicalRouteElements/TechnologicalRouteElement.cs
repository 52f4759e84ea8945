using System;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.References.TechnologicalRouteElements
{
	/// <summary>
	/// Элемент технологического маршрута.
	/// </summary>
	public class TechnologicalRouteElement : SpecialReferenceObject<TechnologicalRouteElementsReference>
	{
		internal TechnologicalRouteElement(TechnologicalRouteElementsReference reference)
			: base(reference)
		{ }

		/// <summary>
		/// Field of this build's own (no first-commit file names its id): a version 5 UUID (URL
		/// namespace) of the member's full name.
		/// </summary>
		public static class Fields
		{
			public static readonly Guid Name = new Guid("d1d1c60a-612d-5b63-b96e-e357aae9c6e2");
		}

		/// <summary>
		/// Наименование элемента маршрута.
		/// </summary>
		public StringParameter Name => (StringParameter)this[Fields.Name];
	}
}
