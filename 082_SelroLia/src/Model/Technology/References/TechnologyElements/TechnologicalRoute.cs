/*
 * Wraps a technological process reference object as a route, exposing its typed parameters by
 * fixed GUID keys and its one-to-many link groups. On first addition the route takes its name from
 * the master object. When the separator parameter changes, the route text is rebuilt by joining
 * the names of the linked route elements with that separator. RegenerateRouteText can leave out
 * one element, so the text can be built without an element that is being deleted.
 */
using System.Linq;

using SelroLia.DOCs.References.TechnologicalRouteElements;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
	public class TechnologicalRoute : TechnologyElement
	{
		/// <summary>
		/// GUID keys into ParameterValues; the property getters cast the stored parameter to the
		/// expected type, so a parameter of another type throws InvalidCastException.
		/// </summary>
		public static class RouteFields
		{
			public static readonly System.Guid Quota = new System.Guid("e77c1132-d079-4b31-8f29-415c9a30ec7e");
			public static readonly System.Guid Route = new System.Guid("da5c50c3-4add-4aea-9e4a-ef2ba4cb3573");
			public static readonly System.Guid ProductionVolume = new System.Guid("e743429a-c37e-46eb-8259-6dd6bdfb2e3b");
			public static readonly System.Guid Separator = new System.Guid("d294337e-4b36-49f0-ac69-eba56fb62d31");
			public static readonly System.Guid RouteTypeParameterGuid = new System.Guid("c9ed4fca-2cc1-45ef-a1b1-98acd3ef71bd");
			public static readonly System.Guid DurationParameterGuid = new System.Guid("5f6fb9f2-18e5-4d46-a59c-ac41f484b365");
			public static readonly System.Guid IsMainParameterGuid = new System.Guid("a3394032-b99e-48c4-8e6f-87db51950405");
		}

		public static class RouteToManyTables
		{
			public static readonly System.Guid TechnologicalRouteElements = new System.Guid("13d6dedf-ee13-424f-9c6c-d5e908c54914");
		}

		public TechnologicalRoute( TechnologicalProcessReference reference ) : base( reference )
		{
		}

		public Int32Parameter Quota
		{
			get { return (Int32Parameter)ParameterValues[RouteFields.Quota]; }
		}

		public Int32Parameter ProductionVolume
		{
			get { return (Int32Parameter)ParameterValues[RouteFields.ProductionVolume]; }
		}

		public StringParameter Route
		{
			get { return (StringParameter)ParameterValues[RouteFields.Route]; }
		}

		public StringParameter Separator
		{
			get { return (StringParameter)ParameterValues[RouteFields.Separator]; }
		}

		public OneToManyRelation ProducedDSE
		{
			// Checks that the group exists before indexing Links.ToMany, so a missing group yields
			// null instead.
			get { return Links.ToMany.LinkGroups.Find( TechnologicalProcess.OneToManyGroups.ProducedDSE ) != null ? Links.ToMany[TechnologicalProcess.OneToManyGroups.ProducedDSE] : null; }
		}

		/// <summary>
		/// Null when the reference has no route-elements group. RegenerateRouteText then leaves
		/// the route text as it is.
		/// </summary>
		public OneToManyRelation RouteElementsGroup => Links.ToMany.LinkGroups.Find(RouteToManyTables.TechnologicalRouteElements) != null ? Links.ToMany[RouteToManyTables.TechnologicalRouteElements] : null;
		/// <summary>
		/// Null whenever RouteElementsGroup is null; otherwise the group's link reference is cast
		/// to TechnologicalRouteElementsReference.
		/// </summary>
		public TechnologicalRouteElementsReference RouteElements => RouteElementsGroup != null ? (TechnologicalRouteElementsReference)RouteElementsGroup.LinkReference : null;

		/// <summary>
		/// Эти метод переопределен для того, чтобы имя маршрута
		/// совпадало с именем изделия, в котором он создается.
		/// </summary>
		protected override void  OnBeginChanges( bool isAdded )
		{
			base.OnBeginChanges( isAdded );

			// Only a newly added route is renamed; editing an existing route keeps its name.
			if (!isAdded)
            {
				return;

			}
			if (MasterObject != null)
			{
	      		Name.Value = MasterObject.ToString();
			}
		}

		protected override void  OnParameterChanged( DOCs.Model.Parameters.Parameter p, object oldValue )
		{
			// Only a separator change rebuilds the text here; changes to other parameters do not.
			if (p == Separator)
			{
				RegenerateRouteText();
			}
			base.OnParameterChanged( p, oldValue );
		}

		public void RegenerateRouteText(ReferenceObject deletedElement = null)
		{
			if (RouteElements == null)
				return;
			// With a null deletedElement every element is kept; for elements A, B, C, separator
			// "-" and B being deleted, the route becomes "A-C".
			var routeElements = RouteElements.Objects.AsList.Where(el => deletedElement == null || el != deletedElement);
			Route.Value = string.Join(Separator.GetString(), routeElements.Select(el => el.Name.Value));
		}
	}
}
