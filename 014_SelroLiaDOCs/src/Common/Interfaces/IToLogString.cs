/*
 * Lets a type supply its own string form for logging.
 */
namespace SelroLia.DOCs.Common.Interfaces
{
	public interface IToLogString
	{
		string ToLogString();
	}
}
