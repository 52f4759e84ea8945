/*
 * Caches configuration names by id for the whole process behind one static lock that allows
 * recursion. GetConfigurationName answers from the dictionary under the read lock; on a miss it
 * asks ClientConfigurationsGateway under the write lock and stores whatever comes back. Clear
 * empties the dictionary.
 */
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways;

namespace SelroLia.DOCs.DatabaseObjects.Cache
{
	public class ConfigurationNamesCache
	{
		private static readonly ReaderWriterLockSlim _lock =
			new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

		private static readonly Dictionary<int, string> _configurationNames = new Dictionary<int, string>(16);

		public static string GetConfigurationName(DatabaseGateway database, int configurationId)
		{
			using (new ReadLockSlimHelper(_lock, 60000))
			{
				if (_configurationNames.TryGetValue(configurationId, out var configurationName))
				{
					return configurationName;
				}
			}

			using (new WriteLockSlimHelper(_lock, 60000))
			{
				var clientConfigurationsGateway = new ClientConfigurationsGateway(database, null);
				var configurationName = clientConfigurationsGateway.GetConfigurationName(configurationId);
				// The stored value replaces any entry another thread added between the two locks.
				return _configurationNames[configurationId] = configurationName;
			}
		}

		public static void Clear()
		{
			using (new WriteLockSlimHelper(_lock, 60000))
			{
				_configurationNames.Clear();
			}
		}
	}
}
