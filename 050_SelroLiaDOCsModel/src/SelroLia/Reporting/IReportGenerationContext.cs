using System;
using System.Collections.Generic;

using SelroLia.DOCs.Common;

namespace SelroLia.Reporting
{
	/// <summary>
	/// What a report generator gets to work with: the template and report files, the objects and
	/// content type the report covers, the connection to read them with, and the values the
	/// generator hands back (positions, errors, the program that wrote the file).
	/// </summary>
	public interface IReportGenerationContext
	{
		String ReportFilePath { get; set; }

		String TemplateFilePath { get; set; }

		Byte[] TemplateProperties { get; set; }

		ReportContentType ContentType { get; set; }

		/// <summary>
		/// Set for the second pass of a set of reports, which updates the document already written.
		/// </summary>
		Boolean UpdateOutputDocument { get; }

		String ConnectionParametersData { get; }

		String GeneratorProgramFilePath { get; set; }

		IAuthorInfo AuthorInfo { get; }

		Int32 ReferenceId { get; }

		Int32 RootObjectId { get; }

		String PathToParameterGroup { get; }

		List<ObjectInfo> ObjectsInfo { get; }

		List<ObjectPositionInfo> ObjectPositions { get; }

		Boolean RefreshPositons { get; }

		String DefaultFolder { get; }

		String ReportGenerationCode { get; }

		String ReportGenerationCodeReferences { get; }

		Boolean DebugMode { get; }

		String GenerationErrors { get; set; }

		XmlString FilterXml { get; }

		IReportDataSetReader ReportDataSetReader { get; }

		/// <summary>
		/// Copies the template file to the report file path.
		/// </summary>
		void CopyTemplateFile();

		void CopyFrom(IReportGenerationContext context);

		Byte[] Serialize(IReportGenerationContext context);

		IReportGenerationContext Deserialize(Byte[] contextData);
	}

	/// <summary>
	/// The context of a report generated as part of a set: the page numbering of all the set's
	/// documents.
	/// </summary>
	public interface ISetOfReportsGenerationContext : IReportGenerationContext
	{
		PageNumerationInfoCollection PagesNumerationInfo { get; set; }

		Int32 TotalPages { get; }
	}
}
