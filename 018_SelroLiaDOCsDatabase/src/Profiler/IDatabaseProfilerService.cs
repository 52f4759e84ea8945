/*
 * Receives RequestInfo records one at a time through Push.
 */
namespace SelroLia.DOCs.Database.Profiler
{
	public interface IDatabaseProfilerService
	{
		void Push(RequestInfo request);
	}
}
