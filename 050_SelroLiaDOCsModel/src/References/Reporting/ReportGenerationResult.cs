/*
 * Carries the outcome of one report generation: the path of the produced file, the linked file
 * object and any error text. One constructor takes these values directly and the other copies them
 * from a finished generation context.
 */
using System;

using SelroLia.DOCs.Model.References.Files;

namespace SelroLia.DOCs.Model.References.Reporting
{
	public class ReportGenerationResult
	{
		#region Construction

		internal ReportGenerationResult( string reportFilePath, ReferenceObject referenceObject, string generationErrors )
		{
			// The `as` cast leaves ReportFileObject null when the object passed is null or is not
			// a file reference object, instead of throwing.
			ReportFileObject = referenceObject as FileReferenceObject;
			ReportFilePath = reportFilePath;
			GenerationErrors = generationErrors;
		}

		internal ReportGenerationResult( ReportGenerationContext generationContext )
		{
			if ( generationContext == null )
				throw new ArgumentNullException( "generationContext" );

			ReportFileObject = generationContext.ReportFileObject;
			ReportFilePath = generationContext.ReportFilePath;
			GenerationErrors = generationContext.GenerationErrors;
		}

		#endregion

		#region Properties

		public String ReportFilePath { get; set; }
		public String GenerationErrors { get; set; }
		public FileReferenceObject ReportFileObject { get; set; }

		#endregion
	}
}
