/*
 * Factory contract that wraps core technological reference objects, reports and technological
 * documents into the ISupportReports, IReport and ITechnologicalDocumentObject interfaces used by
 * the document-set editor.
 */
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.Technology.References;
using SelroLia.Model.Technology.References.SetOfDocuments;

namespace SelroLia.Model.Technology.SetOfDocuments
{
	/// <summary>
	/// Фабрика образом сущностей для SpecificationDocumentGeneratorEditor
	/// </summary>
	public interface ISetOfDocumentsEditorEntitiesFactory
	{
		ISupportReports CreateTechnologicalObject(TechnologicalReferenceObject technologicalObject);

		IReport CreateReport(Report report);

		ITechnologicalDocumentObject CreateTechnologicalDocument(TechnologicalDocument document);
	}
}
