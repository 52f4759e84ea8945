/*
 * Public Dispose sets IsDisposed before calling the derived Dispose(true), so loops that check
 * IsDisposed stop during teardown, and it suppresses finalization even when disposal throws.
 */
using System;

namespace SelroLia.DOCs.RPC.Discovery
{
	public abstract class DiscoveryObject : IDisposable
	{
		#region Конструкторы

		protected DiscoveryObject()
		{
		}

		#endregion

		#region Свойства

		public bool IsDisposed { get; private set; }

		#endregion

		#region Методы

		protected abstract void Dispose(bool disposing);

		public void Dispose()
		{
			try
			{
				IsDisposed = true;

				Dispose(true);
			}
			finally
			{
				GC.SuppressFinalize(this);
			}
		}

		#endregion
	}
}
