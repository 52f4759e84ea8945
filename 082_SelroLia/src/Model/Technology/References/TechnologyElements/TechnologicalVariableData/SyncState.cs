/*
 * Sync actions for a node: add it, delete it, or skip it.
 */
namespace SelroLia.Model.Technology.References.TechnologyElements.TechnologicalVariableData
{
	public enum SyncState
	{
		NeedAdd,
		NeedDelete,
		Ignore
	}
}
