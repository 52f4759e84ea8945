/*
 * A route element of a technological process: it reads its route parameters by fixed GUIDs,
 * reports the products it produces, and marks itself as the main route when changes begin on a new
 * object. Produced products come from one of two places. When the reference is a slave under a
 * material object, the master is the product. Otherwise the produced-DSE links are reloaded,
 * adapted and filtered by whether they exist in the configuration.
 * CheckProductExistInConfiguration and SetMain both use only the first produced product.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.Model.Technology.Common.Adapters;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Technology;
using SelroLia.Technology.References;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.Model.Technology.References.TechnologyElements
{
	public class TechRoute : TechnologyElement, ISupportProducedProducts
	{
		public TechRoute( SelroLia.Technology.References.TechnologicalProcessReference reference )
			: base( reference )
		{
		}

		#region Параметры
		public SelroLia.DOCs.Model.Parameters.Int32Parameter RouteType
		{
			get { return ParameterValues[TechnologicalRoute.RouteFields.RouteTypeParameterGuid] as SelroLia.DOCs.Model.Parameters.Int32Parameter; }
		}

		public SelroLia.DOCs.Model.Parameters.DoubleParameter Duration
		{
			get { return ParameterValues[TechnologicalRoute.RouteFields.DurationParameterGuid] as SelroLia.DOCs.Model.Parameters.DoubleParameter; }
		}

		public SelroLia.DOCs.Model.Parameters.Int32Parameter Quota
		{
			get { return ParameterValues[TechnologicalRoute.RouteFields.Quota] as SelroLia.DOCs.Model.Parameters.Int32Parameter; }
		}

		public SelroLia.DOCs.Model.Parameters.StringParameter Route
		{
			get { return ParameterValues[TechnologicalRoute.RouteFields.Route] as SelroLia.DOCs.Model.Parameters.StringParameter; }
		}

		public SelroLia.DOCs.Model.Parameters.Int32Parameter ProductionVolume
		{
			get { return ParameterValues[TechnologicalRoute.RouteFields.ProductionVolume] as SelroLia.DOCs.Model.Parameters.Int32Parameter; }
		}

		/// <summary>
		/// Параметр, указывающий, является ли текущий маршрут основным
		/// </summary>
		public SelroLia.DOCs.Model.Parameters.BooleanParameter IsMain
		{
			get { return ParameterValues[TechnologicalRoute.RouteFields.IsMainParameterGuid] as SelroLia.DOCs.Model.Parameters.BooleanParameter; }
		}
		#endregion

		public OneToManyRelation ProducedDSEGroup
		{
			// Returns null when the object's link groups do not include the produced-DSE group,
			// instead of letting the indexer run on a missing group.
			get { return Links.ToMany.LinkGroups.Find( TechnologicalProcess.OneToManyGroups.ProducedDSE ) != null ? Links.ToMany[TechnologicalProcess.OneToManyGroups.ProducedDSE] : null; }
		}

		public IEnumerable<ISupportAssemblyNode> GetObjectsSupportingAssemblyNodes()
		{
			// Gathers all descendants loaded recursively and keeps the TechnologyElement ones. The
			// return type compiles because each TechnologyElement converts to
			// ISupportAssemblyNode.
			return Children.RecursiveLoad().OfType<TechnologyElement>();
		}

		IEnumerable<ICompositionObject> ISupportProducedProducts.GetProducedProducts()
		{
			// Slave case: the route sits under a material object, so that master is treated as the
			// produced product.
			if ( Reference.IsSlave && Master is SelroLia.DOCs.Model.References.Nomenclature.MaterialObject )
			{
				// A saved route with no produced-DSE links yields an empty sequence. A new route
				// still yields its master.
				if ( !IsNew && ProducedDSEGroup.Objects.GetCount() == 0 )
				{
					return new ICompositionObject[] { };
				}

				return new ICompositionObject[] { CompositionObjectAdapterFactory.Create( Master as SelroLia.DOCs.Model.References.Nomenclature.MaterialObject ) };
			}
			else
			{
				// Reloads the links so that ones added since the last load are counted.
				ProducedDSEGroup.Objects.Reload();

				// The result is lazy. Linked objects that are not material objects are dropped,
				// and so are products whose adapters report they are absent from the
				// configuration.
				return ProducedDSEGroup.Objects.OfType<SelroLia.DOCs.Model.References.Nomenclature.MaterialObject>().Select( CompositionObjectAdapterFactory.Create ).Where( p => p.CheckExistInConfiguration() );
			}
		}

		public bool CheckProductExistInConfiguration()
		{
			var producedProduct = ( this as ISupportProducedProducts ).GetProducedProducts().FirstOrDefault();

			if ( producedProduct == null )
			{
				// Having no produced product at all is an error here, unlike SetMain, which simply
				// returns.
				throw new InvalidOperationException( Strings.Messages.TechnologyProducedProductNotLinked );
			}

			return producedProduct.CheckExistInConfiguration();
		}

		public OneToManyRelation Materials
		{
			get
			{
				var guid = new Guid( "bbdc2edb-55b8-4eb6-bdd8-e9d6397bc83c" );
				// Uses the same null-guarded lookup as ProducedDSEGroup, but for a link group
				// identified by a literal GUID.
				return Links.ToMany.LinkGroups.Find( guid ) != null ? Links.ToMany[guid] : null;
			}
		}


		#region Устанавливает признак "Основной маршрут" для первого маршрута в перечне маршрутов изделия

		protected override void OnBeginChanges( bool isAdded )
		{
			// Only a new object can claim the main flag, so editing an existing route never
			// reassigns it.
			if ( !IsNew )
				return;

			SetMain();
		}

		private void SetMain()
		{
			var producedProduct = ( this as ISupportProducedProducts ).GetProducedProducts().FirstOrDefault();

			// Without a produced product there is nothing to compare against, so the route stays
			// non-main.
			if ( producedProduct == null )
				return;

			// The three terms below look for routes of the route-type class that are linked to
			// this product's GUID and already have IsMain set to true.
			using ( var filter = new Filter( Reference.ParameterGroup ) )
			{
				var routeTypeClass = Reference.ParameterGroup.Classes.Find( Technology2012Classes.TechRouteType );
				using ( var term0 = new ReferenceObjectTerm( filter.Terms ) )
				{
					term0.Path.AddParameter( Reference.ParameterGroup[SystemParameterType.Class] );
					term0.Operator = ComparisonOperator.Equal;
					term0.Value = routeTypeClass;

					using ( var term = new ReferenceObjectTerm( filter.Terms ) )
					{
						term.Path.AddGroup( ProducedDSEGroup.LinkGroup );
						term.Path.AddParameter( ProducedDSEGroup.LinkGroup.SlaveGroup[SystemParameterType.Guid] );
						term.Operator = ComparisonOperator.Equal;
						term.Value = producedProduct.Guid;

						using ( var term2 = new ReferenceObjectTerm( filter.Terms ) )
						{
							term2.Path.AddParameter( IsMain.ParameterInfo );
							term2.Operator = ComparisonOperator.Equal;
							term2.Value = true;

							// The search runs through a fresh reference on the same connection.
							// For example, if product P already has main route A, creating route B
							// finds A and returns, so B stays non-main.
							if ( new SelroLia.Technology.References.TechnologicalProcessReference( Reference.Connection ).Find( filter ).OfType<TechRoute>().Any() )
								return;
						}
					}
				}
			}

			// No main route exists yet for this product, so this route becomes the main one.
			this.IsMain.Value = true;
		}
		#endregion
	}
}
