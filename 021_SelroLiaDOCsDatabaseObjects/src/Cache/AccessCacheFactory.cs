using System;

using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	/// <summary>
	/// Фабрика создания экземпляра кэша с правами доступа.
	/// </summary>
	internal class AccessCacheFactory : IAccessCacheFactory
	{
		/// <summary>
		/// Инициализированный экземпляр фабрики.
		/// </summary>
		public static AccessCacheFactory Instance { get; } = new AccessCacheFactory();

		/// <summary>
		/// Создать и инициализировать экземпляр кэша доступа.
		/// </summary>
		public AccessCache CreateAccessCache()
		{
			// The result may be uninitialized if the database defaults are not set. In that case
			// IsValid is false.
			var result = new AccessCache();
			InitializeAccessCache(result);
			return result;
		}

		/// <summary>
		/// Инициализировать экземпляр кэша доступа.
		/// </summary>
		public void InitializeAccessCache(AccessCache accessCache)
		{
			if(accessCache == null)
			{
				throw new ArgumentNullException(nameof(accessCache));
			}

			// Returns without error, so the cache stays empty until someone initializes it
			// explicitly.
			if(!DatabaseGateway.DefaultParametersInitialized)
			{
				return;
			}

			using(var gateway = DatabaseGateway.CreateDefaultGateway(false))
			{
				// Forces a full reload even if the cache is already valid, using -1 as the
				// administrators group ID.
				accessCache.Initialize(gateway, -1, true);
			}
		}
	}
}
