/*
 * Builds a map from file-storage id to a file provider and assigns it to an import context. The
 * storages are read as reference data of the file-server parameter group. Each storage is served
 * by its file server when that server answers. Otherwise it is served by a local folder, found by
 * storage name in the file-server configuration. Providers built by one call are kept and reused
 * by later calls on the same holder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.ServerSetup.Actions.Extensions;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DestinationFileProvidersHolder
	{
		/// <summary>
		/// Keyed by the storage object's Key.Id, and filled only by the storage loop in Initialize.
		/// </summary>
		private readonly Dictionary<int, FileProvider> _providers = new Dictionary<int, FileProvider>();
		
		public void Initialize(ImportContext context, Gateway gateway, Logger logger)
		{
			// A context that already has providers is left untouched, and nothing is built for it.
			if (context.DestinationFileProviders.Count != 0)
				return;

			if (_providers.Count > 0)
			{
				context.DestinationFileProviders = _providers;
				return;
			}

			var parameterGroupGateway = new ParameterGroupsGateway(gateway);

			ParameterGroup fileServerGroup = parameterGroupGateway.GetParameterGroup(SystemParameterGroups.FileServers, true, true, true, true);

			// Without the file-server group nothing is cached, so a later call tries again.
			if (fileServerGroup == null)
				return;

			var settings = new DataLoadSettings(parameterGroupGateway.GetParameterGroupTree(fileServerGroup.Key, LoadChildParameterGroupsMode.All));

			var referenceGateway = new ReferenceGateway(parameterGroupGateway, fileServerGroup);
			ReferenceDataObjectCollection storages = referenceGateway.GetReferenceData(settings);

			ParameterInfo defaultParameter = fileServerGroup.Parameters.Find(new Guid("daec5e53-89e1-4cff-b9f4-fd7c9441aabd"));
			ParameterInfo addressParameter = fileServerGroup.Parameters.Find(new Guid("C616A3C9-4008-4EA4-A7B6-742AFF92D5C6"));
			ParameterInfo storageParameter = fileServerGroup.Parameters.Find(new Guid("15e60aad-d5ba-40c9-8e80-6e3062a884b4"));

			var storageConfig = new FileServerConfiguration();

			storageConfig.Load();

			// Throws when more than one storage has the default flag set, or when a storage lacks
			// exactly one value for that parameter.
			ReferenceDataObject defaultStorage = storages.SingleOrDefault(obj => (bool)obj.Parameters.Single(p => p.ParameterId == defaultParameter.Key.Id).Value);

			logger.Trace($"... defaultStorage = {defaultStorage}");

			foreach (ReferenceDataObject storage in storages)
			{
				string address = storage.Parameters.SingleOrDefault(p => p.ParameterId == addressParameter.Key.Id)?.Value.ToString();
				string storageName = storage.Parameters.SingleOrDefault(p => p.ParameterId == storageParameter.Key.Id)?.Value.ToString();

				var fileProvider = new FileServerFileProvider(address, storageName);

				// A reachable file server wins; otherwise the storage falls back to a local path.
				// The name is matched ignoring case, so "Docs" finds "DOCS", and a name missing
				// from the configuration ends the loop with an exception.
				if (fileProvider.IsAlive())
				{
					// Dictionary.Add throws if two storages share a Key.Id.
					_providers.Add(storage.Key.Id, fileProvider);
					continue;
				}

				string fileServerStorageName = storageName;
				
				Storage foundStorage = storageConfig.Storages.FirstOrDefault(s => string.Equals(s.Name, fileServerStorageName, StringComparison.OrdinalIgnoreCase));

				if (foundStorage == null)
					throw new InvalidOperationException($"File storage '{fileServerStorageName}' not found");

				Storage item = foundStorage;

				_providers.Add(storage.Key.Id, new LocalStorageFileProvider(item.Path));

				logger.Trace($"... storage.Key.Id = {storage.Key.Id}");
				logger.Trace("... item.Path = " + item.Path);
			}

			context.DestinationFileProviders = _providers;
		}
	}
}
