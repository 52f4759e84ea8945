/*
 * Reference of route elements whose object and class tree the nested factory builds from one
 * master parameter group; a class of the route element type yields a TechnologicalRouteElement,
 * which exposes its name.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.TechnologicalRouteElements
{
	/// <summary>
	/// Элементы технологического маршрута: список связи маршрута, из имён которого складывается текст маршрута.
	/// </summary>
	public class TechnologicalRouteElementsReference : SpecialReference<TechnologicalRouteElement>
	{
		/// <summary>
		/// Private, so only code inside this class, such as its Factory, can construct it.
		/// </summary>
		private TechnologicalRouteElementsReference(ParameterGroup masterGroup)
			: base(masterGroup)
		{ }

		new public TechnologicalRouteElementTypes Classes
		{
			get { return (TechnologicalRouteElementTypes)base.Classes; }
		}

		protected override TechnologicalRouteElement CreateReferenceObjectForClass(ClassObject classObject)
		{
			// Any other class type yields null rather than an object.
			if (!(classObject is TechnologicalRouteElementType))
				return null;

			return new TechnologicalRouteElement(this);
		}

		public class Factory : SpecialReferenceFactory<TechnologicalRouteElementsReference, TechnologicalRouteElementTypes>
		{
			public override TechnologicalRouteElementsReference CreateReference(ParameterGroup masterGroup)
			{
				return new TechnologicalRouteElementsReference(masterGroup);
			}

			public override TechnologicalRouteElementTypes CreateClassTree(ParameterGroup masterGroup)
			{
				return new TechnologicalRouteElementTypes(masterGroup);
			}
		}
	}
}
