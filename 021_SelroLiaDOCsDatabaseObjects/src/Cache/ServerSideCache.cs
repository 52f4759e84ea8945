using System;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	/// <summary>
	/// A base class for the cache stored on the server-side only.
	/// </summary>
	[Serializable]
	public abstract class ServerSideCache : BaseCache
	{
		/// <summary>
		/// Loads cached data in memory.
		/// </summary>
		/// <param name="source">Object that initiated the reloading of the cached data.</param>
		/// <param name="args">Optional arguments required for reloading the cached data.</param>
		public abstract void Reload(object source, params object[] args);

		/// <summary>
		/// Called when the server starts, with the folder the cache may use for temporary files.
		/// </summary>
		public abstract void OnServerStarted(string tempFolder);
		public abstract void OnServerStopped(string tempFolder);
	}
}
