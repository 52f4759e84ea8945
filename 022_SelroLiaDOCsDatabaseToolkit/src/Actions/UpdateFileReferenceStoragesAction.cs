/*
 * Makes the file server records in the FileServers parameter group match a given storage list.
 * Records whose id is not in the list are deleted first, then each listed storage is updated when
 * its id is positive or added otherwise. One storage is always flagged default when the list marks
 * none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Queries;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class UpdateFileReferenceStoragesAction : SetupAction
	{
		private List<FileReferenceStorage> _storages;

		public UpdateFileReferenceStoragesAction(List<FileReferenceStorage> storages)
		{
			// The list is copied, so later changes to the caller's list do not affect Run.
			_storages = new List<FileReferenceStorage>(storages);
		}

		protected override void Run(DatabaseSession session)
		{
			var parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			var group = parameterGroupsGateway.GetParameterGroup(SystemParameterGroups.FileServers, true, true);
			var gateway = new ReferenceGateway(parameterGroupsGateway, group);
			var nameParameter = group.Parameters.Find(FileServerFields.FileServerName);
			var defaultParameter = group.Parameters.Find(FileServerFields.DefaultServer);
			var addressParameter = group.Parameters.Find(FileServerFields.ServerPlaceAddress);
			var serverParameter = group.Parameters.Find(FileServerFields.FileServerAddress);

			// An empty list throws here, before any record is deleted.
			if (_storages.Count == 0)
				throw new InvalidOperationException(Properties.Resources.FileReferenceStoragesNotSet);

			// When no storage is marked default, the first one in the list gets the default flag;
			// for example with three unmarked storages the first gets true and the other two get
			// false.
			var defaultStorageExists = _storages.Any(s => s.IsDefault);
			var defaultStorageIsSet = false;

			foreach (var existingStorage in gateway.GetReferenceData(new DataLoadSettings(), -1, 0))
			{
				// Existing records whose id appears in the list are kept, because the loop below
				// updates them.
				if (_storages.Any(s => s.Id == existingStorage.Key.Id))
					continue;

				gateway.DeleteRecord(existingStorage.Key.Id, true);
			}

			foreach (var storage in _storages)
			{
				var referenceData = new ReferenceDataObject();
				referenceData.Parameters.Add(new Parameter(nameParameter.Key.Id, storage.Name));
				referenceData.Parameters.Add(new Parameter(serverParameter.Key.Id, storage.FileServerAddress));
				referenceData.Parameters.Add(new Parameter(addressParameter.Key.Id, storage.FileServerStorage));

				if (!defaultStorageExists && !defaultStorageIsSet)
					referenceData.Parameters.Add(new Parameter(defaultParameter.Key.Id, defaultStorageIsSet = true));
				else
					referenceData.Parameters.Add(new Parameter(defaultParameter.Key.Id, storage.IsDefault));

				// A positive id refers to an existing record and is updated; zero or negative adds
				// a new record.
				if (storage.Id > 0)
				{
					referenceData.Key = new GuidKey() { Id = storage.Id };
					gateway.UpdateRecord(referenceData, null, true);
				}
				else
				{
					gateway.AddRecord(referenceData);
				}
			}
		}

		public override string ToString()
		{
			return Properties.Resources.RegisteringFileStorage;
		}
	}
}
