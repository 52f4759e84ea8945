/*
 * Contract for collecting variable data objects to add, singly or in bulk, or to delete, alongside
 * Pull and CancelChanges operations.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
	using System.Collections.Generic;

	public interface ISaveService
	{
		void Add(IEnumerable<IVariableDataObject> referenceObjects);

		void Add(IVariableDataObject referenceObject);

		void AddToDelete(IVariableDataObject referenceObject);

		void Pull();
		void CancelChanges();
	}
}
