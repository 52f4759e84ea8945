/*
 * Wraps technological objects, reports and technological documents in the adapter types used by
 * the documents set editor. Each method builds a new adapter around its argument.
 */
using SelroLia.DOCs.Model.References.Reporting;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References;
using SelroLia.Model.Technology.References.SetOfDocuments;
using SelroLia.Model.Technology.References.TechnologyElements;
using SelroLia.Technology.References;

namespace SelroLia.Model.Technology.SetOfDocuments
{
    /// <summary>
    /// Представляет фабрику для сущностей, используемых при создании комплекта документов на плоском графе.
    /// </summary>
    public class EntitiesForDocumentsSetEditorFactory : ISetOfDocumentsEditorEntitiesFactory
    {
        /// <inheritdoc />
        public ISupportReports CreateTechnologicalObject(TechnologicalReferenceObject technologicalObject)
        {
            // The argument is cast to TechnologyElement, so any other TechnologicalReferenceObject
            // throws InvalidCastException here.
            return new SupportReportsObjectAdapter((TechnologyElement)technologicalObject);
        }

        /// <inheritdoc />
        public IReport CreateReport(Report report) => new ReportAdapter(report);

        /// <inheritdoc />
        public ITechnologicalDocumentObject CreateTechnologicalDocument(TechnologicalDocument document)
        {
            // A new adapter is built on every call, so two calls with the same document give two
            // distinct objects.
            return new TechnologicalDocumentObjectAdapter(document);
        }
    }
}
