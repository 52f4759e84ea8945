/*
 * Writes the configured list of file storages into the records of the file-server parameter group.
 * Run loads the existing records with only their address and place parameters, and MatchStorages
 * pairs each configured storage with at most one of those records. For each pair a new record
 * object is built from the storage's name, address, place and default flag. It then either updates
 * the record under the storage's own id, updates the paired record, or adds a new one. When no
 * configured storage is marked default, the first one written is stored as the default.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SelroLia.DOCs;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Cache.References;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// A setup action that registers the storages given at construction in the file-server
	/// parameter group.
	/// </summary>
	public class UpdateFileReferenceStoragesAction : SetupAction
	{
		/// <summary>
		/// A private copy of the constructor argument, so later changes to the caller's list do not
		/// reach Run.
		/// </summary>
		private readonly List<FileReferenceStorage> _storages;

		public UpdateFileReferenceStoragesAction(List<FileReferenceStorage> storages)
		{
			// An empty list is refused at construction, so Run always has at least one storage to
			// write; a null list fails here on Count.
			if (storages.Count == 0)
			{
				throw new InvalidOperationException(Texts.FileReferenceStoragesNotSet);
			}

			_storages = new List<FileReferenceStorage>(storages);
		}

		protected override void Run(DatabaseSession session)
		{
			var fileServerGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);
			var info = fileServerGroupsGateway.GetParameterGroup(SystemParameterGroups.FileServers, true, true, true, true);
			var storageGateway = new ReferenceGateway(fileServerGroupsGateway, info);

			// These ParameterInfo objects supply the parameter key ids used both to read existing
			// records and to fill the new ones.
			var fileServerNamePInfo = info.Parameters.Find(FileServerFields.FileServerName);
			var defaultPInfo = info.Parameters.Find(FileServerFields.DefaultServer);
			var storagePInfo = info.Parameters.Find(FileServerFields.ServerPlaceAddress);
			var serverPInfo = info.Parameters.Find(FileServerFields.FileServerAddress);
			// Only the address and place parameters are loaded, because they are the only values
			// IsFileStoragesEqual reads besides the record id.
			var datas = GetExistingStorages(storageGateway, serverPInfo, storagePInfo);

			var matches = MatchStorages(_storages, datas, serverPInfo, storagePInfo);

			// удаляем несоответствующие сторадже записи в базе данных.
			foreach (var (storage, rdo) in matches)
			{
				if (storage == null)
				{
					storageGateway.DeleteRecord(rdo.Key.Id, true, false);
				}
			}

			matches = matches.Where(x => x.storage != null).ToList();

			var classesGateway = new ClassesGateway(session.Database, DefaultSession);
			var context = new ImportContext(Database, ImportMode.ConvertFromPreviousVersion);

			// Computed once before the loop. If it is false, the first storage written is forced
			// to be the default and later ones keep their own flag. For example, with A and B both
			// non-default, A is stored as default and B as not.
			bool hasDefault = matches.Any(s => s.storage.IsDefault);

			// обновляем или создаем новые записи на основе информации из конфигурации сторадже
			foreach (var (config, rdo) in matches)
			{
				try
				{
					// When the group supports classes, every record gets the group's first
					// reference class; otherwise ClassId stays 0.
					var storageClass = info.SupportsClasses ? classesGateway.GetReferenceClasses(info.Key.Id).Classes.First() : null;
					var parameters = new ReferenceDataObject { ClassId = storageClass?.Key.Id ?? 0 };
					parameters.Parameters.Add(new Parameter(fileServerNamePInfo.Key.Id, config.Name));
					parameters.Parameters.Add(new Parameter(serverPInfo.Key.Id, config.FileServerAddress));
					parameters.Parameters.Add(new Parameter(storagePInfo.Key.Id, config.FileServerStorage));
					if (hasDefault)
					{
						parameters.Parameters.Add(new Parameter(defaultPInfo.Key.Id, config.IsDefault));
					}
					else
					{
						hasDefault = true;
						parameters.Parameters.Add(new Parameter(defaultPInfo.Key.Id, true));
					}

					// The storage's own positive id takes precedence over the matched record, so
					// an explicitly identified record is updated even if matching paired the
					// storage elsewhere.
					if (config.Id > 0)
					{
						parameters.Key = new GuidKey { Id = config.Id };
						storageGateway.UpdateRecord(parameters, null, true, context);
					}
					else if (rdo != null)
					{
						parameters.Key = new GuidKey { Id = rdo.Key.Id };
						storageGateway.UpdateRecord(parameters, null, true, context);
					}
					else
					{
						storageGateway.AddRecord(parameters, null, context);
					}
				}
				catch (Exception exception)
				{
					// Rewraps any failure with the storage's id, name, address and place so the
					// failing configuration entry can be identified; the original exception is
					// kept as the inner one.
					throw new InvalidOperationException(
						$"{exception.Message}: Storage: ID={config.Id}; Name='{config.Name}'; Address='{config.FileServerAddress}'; Storage='{config.FileServerStorage}';",
						exception);
				}
			}
		}

		private static ReferenceDataObjectCollection GetExistingStorages(ReferenceGateway referenceGateway, ParameterInfo addressParameter, ParameterInfo placeParameter)
		{
			var settings = new DataLoadSettings();
			settings.LoadParameters.Parameters.Add(addressParameter.Key.Id);
			settings.LoadParameters.Parameters.Add(placeParameter.Key.Id);
			return referenceGateway.GetReferenceData(settings);
		}

		/// <summary>
		/// Two storages are equal on the same id, or otherwise when both address and place match as
		/// strings. A missing database value becomes null and matches only a null configured value.
		/// </summary>
		private static bool IsFileStoragesEqual(FileReferenceStorage first, ReferenceDataObject second, ParameterInfo addressParameter, ParameterInfo placeParameter)
		{
			if (first.Id == second.Key.Id)
			{
				return true;
			}

			var address = second[addressParameter.Key].Value?.ToString();
			var place = second[placeParameter.Key].Value?.ToString();
			return first.FileServerAddress == address &&
				   first.FileServerStorage == place;
		}

		private static IReadOnlyCollection<(FileReferenceStorage storage, ReferenceDataObject data)> MatchStorages(
			ICollection<FileReferenceStorage> fromConfiguration,
			ICollection<ReferenceDataObject> fromDatabase,
			ParameterInfo addressParameter,
			ParameterInfo placeParameter)
		{
			// Each pair holds either a matched database record or null, meaning a new record must
			// be added.
			var matches = new List<(FileReferenceStorage storage, ReferenceDataObject data)>(Math.Max(fromConfiguration.Count, fromDatabase.Count));
			// Ids of database records already claimed, so no record is paired with two configured
			// storages.
			var set = new HashSet<int>(fromDatabase.Count);
			foreach (var config in fromConfiguration)
			{
				// ищем совпадения в ранее зарегистрированных сторадже
				var rdo = fromDatabase.FirstOrDefault(x => IsFileStoragesEqual(config, x, addressParameter, placeParameter));
				if (rdo == null ||
					set.Contains(rdo.Key.Id))
				{
					matches.Add((config, null)); // запись не найдена -> добавляем
				}
				else
				{
					matches.Add((config, rdo)); // запись найдена
					set.Add(rdo.Key.Id);
				}
			}

			return matches;
		}

		/// <summary>
		/// The text shown for this action, taken from the string resources.
		/// </summary>
		public override string ActionComment => Texts.RegisteringFileStorage;
	}
}
