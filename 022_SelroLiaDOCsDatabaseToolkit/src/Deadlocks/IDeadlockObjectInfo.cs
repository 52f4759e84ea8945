/*
 * Exposes a read-only name and details string for one object.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Deadlocks
{
	public interface IDeadlockObjectInfo
	{
		string Name { get; }
		string Details { get; }
	}
}
