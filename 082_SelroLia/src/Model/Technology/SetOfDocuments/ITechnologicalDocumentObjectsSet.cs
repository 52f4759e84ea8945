/*
 * Contract for a set that exposes its technological documents as a sequence.
 */
using System.Collections.Generic;
using SelroLia.DOCs.Model.Links;
using SelroLia.Model.Technology.Links;
using SelroLia.Model.Technology.References.SetOfDocuments;

namespace SelroLia.Model.Technology.SetOfDocuments
{
	public interface ITechnologicalDocumentObjectsSet
	{
		IEnumerable<ITechnologicalDocumentObject> GetDocuments();
	}
}
