/*
 * Contract that sorts variable data objects by the integer mapped to each.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
	using System.Collections.Generic;

	public interface ISortService
	{
		void Sort(IDictionary<IVariableDataObject, int> pairs);
	}
}
