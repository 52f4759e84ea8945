using System.Threading;

namespace SelroLia.DOCs.Common.Extensions.Framework
{
	public static class CancellationTokenSourceExtensions
	{
		/// <summary>
		/// Releases the source, as Dispose does; a source already released is left as it is.
		/// </summary>
		public static void Close(this CancellationTokenSource source)
		{
			source?.Dispose();
		}
	}
}
