/*
 * Declares one parameterless Run method that returns nothing.
 */
namespace SelroLia.DOCs.Common.Helpers.Timers
{
	public interface ITimerAction
	{
		void Run();
	}
}
