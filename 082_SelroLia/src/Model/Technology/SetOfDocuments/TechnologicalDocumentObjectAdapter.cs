/*
 * Wraps a technological document as ITechnologicalDocumentObject. It exposes the document's
 * technological object, file and report through adapters and writes assigned values back to the
 * document.
 */
using System;

using SelroLia.Model.Technology.Common.Adapters;
using SelroLia.Model.Technology.Common.Interfaces;
using SelroLia.Model.Technology.References.SetOfDocuments;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.SetOfDocuments
{
	internal class TechnologicalDocumentObjectAdapter : ITechnologicalDocumentObject
	{
		readonly TechnologicalDocument _document;

		/// <summary>
		/// A null document throws at construction.
		/// </summary>
		public TechnologicalDocumentObjectAdapter(TechnologicalDocument document) => _document = document ?? throw new ArgumentNullException(nameof(document));

		public ISupportReports TechnologicalObject
		{
			// Each get creates a new adapter. The stored object must be a TechnologyElement, or
			// the cast throws.
			get => new SupportReportsObjectAdapter((TechnologyElement)_document.TechnologicalObject);
			set => _document.TechnologicalObject = value.GetCoreObject();
		}

		public IFileObject FileObject
		{
			// Null when no file is set. The setter stores the core object of the given adapter.
			get => _document.FileObject != null ? new FileObjectAdapter(_document.FileObject) : null;
			set => _document.FileObject = value.GetCoreObject();
		}

		public IReport ReportObject
		{
			get => _document.ReportObject != null ? new ReportAdapter(_document.ReportObject) : null;
			set => _document.ReportObject = value.GetCoreObject();
		}

		public SelroLia.DOCs.Model.References.ReferenceObject GetCoreObject() => _document;

		public void Delete() => _document.Delete();
	}
}
