/*
 * Contract for the document-set editor: it holds wrapped technology elements and a selection of
 * reports, and stores a nullable flag for each element and report pair. It also finds the document
 * for an element or for an element and report pair. Elements can be added from a reportable object
 * or from an existing document, and deleted documents can be listed.
 */
using System.Collections;
using System.Collections.Generic;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.SetOfDocuments;

namespace SelroLia.Model.Technology.SetOfDocuments
{
	public interface IReportKitEditor
	{
		// ReportObjectValues

		bool? GetValue(IEditorSupportReportsObject technologyElement, IReport report);

		/// <summary>
		/// The nullable bool gives a third, unset state besides true and false.
		/// </summary>
		void SetValue(IEditorSupportReportsObject technologyElement, IReport report, bool? value);

		// ReportObjectValues end

		IEnumerable<IEditorSupportReportsObject> GetEditorSupportReportsObjects();

		IEnumerable<ITechnologicalDocumentObject> GetDeletedTechnologicalDocument();

		IEnumerable<IReport> GetReports();

		IEditorSupportReportsObject AddEditorSupportReportsObject(ISupportReports supportReportsObject);

		/// <summary>
		/// This overload wraps an existing document instead of a bare reportable object.
		/// </summary>
		IEditorSupportReportsObject AddEditorSupportReportsObject(ITechnologicalDocumentObject document);

		void RemoveEditorSupportReportsObject(ISupportReports supportReportsObject);

		// Working with reports

		bool AddReport(IReport report, bool isDefaultSelected);

		/// <summary>
		/// Установить порядок следования отчета в группе
		/// </summary>
		void SetReportOrder(IReport report, int position);

		/// <summary>
		/// Убрать данный Репорт из выбранных для данного редактора!
		/// </summary>
		void RemoveReport(IReport report);

		// Working with reports end

		ITechnologicalDocumentObject GetDocumentByReport(IEditorSupportReportsObject technologyElement, IReport report);

		ITechnologicalDocumentObject GetDocument(IEditorSupportReportsObject technologyElement);

		bool IsReportEnable(IClassObject classObject, IReport report);
	}
}
