/*
 * Output document that runs a set of other reports, always executable and exempt from licence
 * checks. Generate picks the linked kit reports that fit the current objects and runs each twice
 * on one shared context. The first pass creates each report file and collects all paths in
 * SetOfReportFilePaths. The second pass regenerates each into its own file with overwriting and
 * document update switched on. InitializeContext prepares the shared context, and OnSaving refuses
 * kits whose report is missing or belongs to another content reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs.Model.References.Reporting.ReportsKit;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Resources;
using SelroLia.Reporting;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Reporting
{
	public class SetOfReports : OutputDocument
	{
		#region Construction

		internal SetOfReports( ReportReference reference )
			: base( reference )
		{
		}

		#endregion

		#region Properties

		public override Boolean CanExecute
		{
			get { return true; }
		}

		#endregion

		#region Overrides

		public override Boolean ValidateLicense( Boolean throwOnError )
		{
			return true;
		}

		public override void Generate( ReportGenerationContext context )
		{
			InitializeContext( context, true );

			context.SetOfReportFilePaths = new List<String>();

			var contentReferenceGuid = ContentReferenceGuid;

			// A kit document is kept when its filter is absent or invalid, when the filter targets
			// a different master group, or when every object in the context matches the filter.
			var reportKits = GetKitDocuments()
				.Where( d =>
					{
						var filter = d.GetFilter();

						if ( filter == null || !filter.IsValid() )
							return true;

						if ( filter.MasterGroup.Guid != contentReferenceGuid )
							return true;

						// Each object is matched through its link when it has one, otherwise
						// through its reference object.
						return !context.Objects.Any( o => !filter.Match( o.Link ?? (Object)o.ReferenceObject ) );
					} )
				.Select( obj => obj.Report )
				.Where( o => !o.Class.IsInherit( ReportTypes.Keys.SetOfReports ) )
				.Select( o => new ReportKitInfo { Report = o } )
				.ToList();

			foreach ( var reportKit in reportKits )
			{
				// Paths and template properties are cleared before each report so none inherits
				// values left by the previous one.
				context.ReportFilePath = context.TemplateFilePath = String.Empty;
				context.TemplateProperties = null;

				reportKit.Report.Generate( context );

				reportKit.ReportFilePath = context.ReportFilePath;
				context.SetOfReportFilePaths.Add( context.ReportFilePath );
			}

			// By this pass SetOfReportFilePaths holds every report's path. Each report is
			// regenerated into the file from the first pass, overwriting it and updating its
			// output document.
			foreach ( var reportKit in reportKits )
			{
				context.TemplateFilePath = String.Empty;
				context.ReportFilePath = reportKit.ReportFilePath;
				context.TemplateProperties = null;
				context.UpdateOutputDocument = true;
				context.OverwriteReportFile = true;

				reportKit.Report.Generate( context );
			}
		}

		private class ReportKitInfo
		{
			public OutputDocument Report { get; set; }
			public String ReportFilePath { get; set; }
		}

		/// <summary>
		/// Fills the context with this set's Id, its parameters converted to context parameters and
		/// its overwrite flag; opening the file is always switched off.
		/// </summary>
		public override void InitializeContext( ReportGenerationContext context, Boolean generating )
		{
			if ( context == null )
				throw new ArgumentNullException( "context" );

			context.ReportId = Id;

			context.SetOfReportsParameters = GetReportParameters()
				.Select( obj => obj.CreateContextParameter() )
				.ToList();

			context.OverwriteReportFile = OverwriteReportFile;

			context.OpenFile = false;

			// A stored open type other than UseSettings is rewritten to UseSettings inside a
			// BeginChanges/EndChanges pair.
			if ( OpenType != OpenReportType.UseSettings )
			{
				BeginChanges( true );

				((Int32Parameter)this[Fields.OpenType]).Value = (Int32)OpenReportType.UseSettings;

				EndChanges();
			}
		}

		#endregion

		#region Public Properties and Methods

		internal static class Groups
		{
			public static readonly Guid ReportKitDocuments = new Guid( "1f6531e0-4f95-48d2-b326-3d02e9046cff" );
			public static readonly Guid SetOfReportsParameters = new Guid( "58643766-9f32-447e-8ab6-0383fb706ba0" );
		}

		internal IEnumerable<ReportKitDocument> GetKitDocuments()
		{
			return Links.ToMany[Groups.ReportKitDocuments].Cast<ReportKitDocument>();
		}

		public IEnumerable<ReportsKit.SetOfReportsParameter> GetReportParameters()
		{
			return Links.ToMany[Groups.SetOfReportsParameters].Cast<ReportsKit.SetOfReportsParameter>();
		}

		protected override Boolean OnSaving()
		{
			// All returns true for an empty sequence, so a set with no kit documents passes; one
			// kit with no report or another content reference throws.
			if ( !GetKitDocuments().All( obj => obj.Report != null && obj.Report.ContentReferenceGuid == ContentReferenceGuid ) )
				throw new InvalidOperationException( Strings.Messages.SetOfReportsIsEmptyError );

			return base.OnSaving();
		}

		#endregion
	}
}
