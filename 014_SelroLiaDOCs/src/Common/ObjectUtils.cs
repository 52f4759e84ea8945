/*
 * Disposes a possibly null object synchronously and returns an already completed ValueTask.
 */
using System.Threading.Tasks;

namespace SelroLia.DOCs.Common
{
	public static class ObjectUtils
	{
		public static ValueTask DisposeAsync( System.IDisposable disposable )
		{
			if( disposable != null )
				disposable.Dispose();

			return default;
		}
	}
}
