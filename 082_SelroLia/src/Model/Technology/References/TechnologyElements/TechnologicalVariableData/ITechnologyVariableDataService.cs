/*
 * Contract that synchronizes a process's variable data elements against a root node of
 * typical-group sync info.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
	public interface ITechnologyVariableDataService
	{
		void SynchronizeVariableDataElements(ITechnologicalProcessVariableData process, ITypicalGroupTechnologyElementSyncInfo root);
	}
}
