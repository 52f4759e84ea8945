/*
 * Lets an object return its internal state as one string dump.
 */
namespace SelroLia.DOCs.Common.Interfaces
{
	public interface IInternalStateDump
	{
		string GetDump();
	}
}
