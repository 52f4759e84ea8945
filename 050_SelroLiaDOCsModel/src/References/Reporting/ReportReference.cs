/*
 * Reference holding output documents (reports and sets of reports), with lookups by template file
 * and by content reference. GetReports loads every output document once and groups them by content
 * reference path into a cache sorted by name. It registers a reference-change watcher that clears
 * the cache, and all cache access runs under one lock. CreateReferenceObjectForClass picks the
 * concrete document type from the report class.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Notification;

namespace SelroLia.DOCs.Model.References.Reporting
{
	public class ReportReference : SpecialReference<OutputDocument>
	{
		#region Construction

		private ReportReference( ParameterGroup masterGroup )
			: base( masterGroup )
		{
		}

		/// <summary>
		/// Binds to the connection's built-in Reports reference, unlike the private constructor
		/// used by the factory.
		/// </summary>
		public ReportReference( ServerConnection connection )
			: base( connection, SpecialReference.Reports )
		{
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns the first output document whose template-file link points to an object with the
		/// template's system Guid, or null when there is no template, no such link or no match.
		/// </summary>
		public OutputDocument FindByTemplate( FileObject template )
		{
			if ( template == null )
				return null;

			var group = ParameterGroup.OneToOneLinks.Find( OutputDocument.Fields.TemplateFile );

			if ( group == null )
				return null;

			// The filter is disposed after the search; the result is taken with FirstOrDefault
			// inside the using block.
			using ( var filter = new Filter( ParameterGroup ) )
			{
				var term = new ReferenceObjectTerm( filter.Terms );

				term.Path.AddGroup( group );
				term.Path.AddParameter( group.SlaveGroup.OneToOneParameters.Find( SystemParameterType.Guid ) );
				term.Operator = ComparisonOperator.Equal;
				term.Value = template.SystemFields.Guid;

				return Find( filter ).OfType<OutputDocument>().FirstOrDefault();
			}
		}

		#endregion

		#region Nested Types

		internal class Factory : SpecialReferenceFactory<ReportReference, ReportTypes>
		{
			#region Overrides

			/// <summary>
			/// Returns true, marking this reference type as static for the factory machinery.
			/// </summary>
			public override Boolean IsStatic
			{
				get { return true; }
			}

			public override ReportReference CreateReference( ParameterGroup masterGroup )
			{
				return new ReportReference( masterGroup );
			}

			public override ReportTypes CreateClassTree( ParameterGroup masterGroup )
			{
				return new ReportTypes( masterGroup );
			}

			#endregion
		}

		/// <summary>
		/// Orders documents by name using culture-sensitive String.Compare; null names sort first.
		/// </summary>
		private class ReportComparer : IComparer<OutputDocument>
		{
			#region IComparer<OutputDocument> Members

			public int Compare( OutputDocument x, OutputDocument y )
			{
				return String.Compare( x.Name, y.Name );
			}

			#endregion
		}

		/// <summary>
		/// Cache of documents per content reference path; null means it must be rebuilt on the next
		/// GetReports call.
		/// </summary>
		private Dictionary<ReferencePath, List<OutputDocument>> _reports;
		private EventWatcherLock _eventWatcherLock;

		/// <summary>
		/// Watcher callback: clearing the cache under the lock forces a full reload on the next
		/// request.
		/// </summary>
		private void ReferenceChanged( Int32 referenceId, Int32 objectId, Int32 clientView )
		{
			lock ( _syncRoot )
			{
				_reports = null;
			}
		}

		/// <summary>
		/// Returns the cached reports whose content path ends in the given reference's group. The
		/// returned list is the cached instance itself, not a copy.
		/// </summary>
		internal List<OutputDocument> GetReports( Reference reference )
		{
			// The reports reference has no reports about itself, so it gets a fresh empty list.
			if ( reference == this )
				return new List<OutputDocument>();

			lock ( _syncRoot )
			{
				List<ReferenceInfo> dependentReferences = null;

				// The list of references to watch is built only while no watcher has been
				// registered, so later calls skip it.
				if ( _eventWatcherLock == null )
				{
					dependentReferences = new List<ReferenceInfo>( 2 );
					dependentReferences.Add( ParameterGroup.ReferenceInfo );
				}

				if ( _reports == null )
				{
					var generatorsReference = ServerGateway.Connection.ReferenceCatalog.Find( SpecialReference.ReportGenerators );

					// The generator relation is added to load settings, and the generators
					// reference is watched, only while that reference exists with Normal activity
					// status.
					if ( generatorsReference != null && generatorsReference.ActivityStatus == GroupActivityStatus.Normal )
					{
						var link = ParameterGroup.OneToOneLinks.Find( OutputDocument.Fields.ReportGenerator );

						LoadSettings
							.AddRelation( link )
							.AddAllParameters();

						if ( dependentReferences != null )
						{
							dependentReferences.Add( generatorsReference );
						}
					}

					var objects = Objects.RecursiveLoad().OfType<OutputDocument>();

					_reports = new Dictionary<ReferencePath, List<OutputDocument>>();

					// Documents without a content reference path are left out of the cache.
					foreach ( var o in objects.Where( o => o.ContentReferencePath != null ) )
					{
						List<OutputDocument> documents;
						if ( !_reports.TryGetValue( o.ContentReferencePath, out documents ) )
						{
							_reports.Add( o.ContentReferencePath, documents = new List<OutputDocument>() );
						}

						documents.Add( o );
					}

					foreach ( var reports in _reports.Values )
					{
						reports.Sort( new ReportComparer() );
					}
				}

				if ( _eventWatcherLock == null )
				{
					_eventWatcherLock = Connection.EventWatcher.WatchReferencesChanged( dependentReferences, null, ReferenceChanged );
				}

				// Each key's last group item must have at least one GroupPathItem, since Last
				// throws on none; a match compares its group Guid with the requested reference's
				// group Guid.
				var path = _reports.Keys.FirstOrDefault( o => o.OfType<GroupPathItem>().Last().Group.Guid == reference.ParameterGroup.Guid );
				if ( path != null)
				{
					return _reports[path];
				}

				return new List<OutputDocument>();
			}
		}
		private Object _syncRoot = new Object();

		/// <summary>
		/// A class inheriting both report kinds yields a Report because IsReport is checked first;
		/// any other class yields null.
		/// </summary>
		protected override OutputDocument CreateReferenceObjectForClass( ClassObject classObject )
		{
			var type = (ReportType)classObject;

			if ( type.IsReport )
			{
				return new Report( this );
			}
			else if ( type.IsSetOfReports )
			{
				return new SetOfReports( this );
			}

			return null;
		}

		#endregion
	}
}
