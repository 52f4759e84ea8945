/*
 * Contract for a document that ties together a reportable object, its file and its report, with
 * access to the core object and deletion.
 */
using SelroLia.DOCs.Model.References;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.SetOfDocuments
{
	public interface ITechnologicalDocumentObject
	{
		ISupportReports TechnologicalObject { get; set; }

		IFileObject FileObject { get; set; }

		IReport ReportObject { get; set; }

		ReferenceObject GetCoreObject();
		void Delete();
	}
}
