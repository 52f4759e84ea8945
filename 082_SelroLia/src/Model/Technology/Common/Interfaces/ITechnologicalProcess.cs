/*
 * A technological object that supports produced products, enumerates its operations, and can
 * create an assembly operation for a given produced product.
 */
using System.Collections.Generic;
using SelroLia.Model.Technology.References.TechnologyElements;

namespace SelroLia.Model.Technology.Common.Interfaces
{
	public interface ITechnologicalProcess :  ITechnologicalObject, IReferenceObject, ISupportProducedProducts
	{
		IEnumerable<ITechnologicalOperation> GetOperations();
		void CreateAssemblyOperation(ICompositionObject producedProduct);
	}
}
