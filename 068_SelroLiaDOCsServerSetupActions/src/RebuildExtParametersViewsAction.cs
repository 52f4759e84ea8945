/*
 * Regenerates the automatic views for every parameter group whose type supports extended
 * parameters. On SQL Server it also rebuilds the BIU triggers on each value table of the
 * extended-parameter storages those groups use. Every query is collected into one list of batches,
 * and nothing touches the database until that list is executed after all groups have been
 * processed.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using static SelroLia.DOCs.Data.ExtendedParameters;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Fields;
using SelroLia.DOCs.Database.FieldValues;
using SelroLia.DOCs.Database.Platforms;
using SelroLia.DOCs.Database.Queries;
using SelroLia.DOCs.Database.Tables;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.ServerResources;
using SelroLia.DOCs.Data.ParameterValueStorages;
using SelroLia.DOCs.ServerSetup.Actions.Maintenance;
using System.Data.SqlClient;
using Strings = SelroLia.DOCs.ServerResources.Strings;


namespace SelroLia.DOCs.ServerSetup.Actions
{
	[DatabasePlatform(DatabaseEngine.AllSupported)]
	public class RebuildExtParametersViewsAction : SetupAction
	{
		public override string Name { get; set; } = Strings.Texts.RebuildingOptimizationViews;

		public RebuildExtParametersViewsAction()
		{
		}

		// Модернизируем представления доп. параметров для существующих типов групп параметров,
		// которое имеют атрибут SupportsExtendedParameters.
		protected override void Run(DatabaseSession session)
		{
			// The platform check runs before any gateway call, so an unsupported server fails
			// before any batch is built.
			DatabasePlatformValidator.ThrowIfPlatformNotSupportType(this.GetType(), Database.DatabaseServer);

			DatabaseGateway database = session.Database;
			var batchList = new List<Batch>();
			var parameterGroupsGateway = new ParameterGroupsGateway(session.Database, DefaultSession);

			// The type filter here is lazy and only runs when the second gateway call consumes it.
			// That call loads just the matching groups, with their parameters included.
			IEnumerable<int> parameterGroupTypes = parameterGroupsGateway
				.GetParameterGroups((ParameterGroupType[])System.Enum.GetValues(typeof(ParameterGroupType)))
				.Where(x => x.SupportsExtendedParameters)
				.Select(x => x.Key.Id);

			List<ParameterGroup> parameterGroups = parameterGroupsGateway
				.GetParameterGroups(parameterGroupTypes, parameters: true).ToList();
			var earlierUsedExtendedParameterStorages = new HashSet<int>();

			foreach (ParameterGroup parameterGroup in parameterGroups)
			{
				// Для каждой группы параметров создаём пакет с запросом создания представлений и групповых триггеров.
				parameterGroupsGateway.BuildRecreateAutoViewsBatches(parameterGroup, batchList);

				// Trigger rebuilding applies only to SQL Server. On other platforms only the view
				// batches are queued.
				if (database.DatabaseServer == DatabaseServerType.SqlServer)
				{
					// Перестраиваем триггер для таблиц связанных с группой параметра.
					int extendedParametersStorageId = parameterGroup.ExtendedParametersStorage?.Key?.Id
						?? ExtendedParametersStorage.DefaultValuesStorage.Key.Id;

					// HashSet.Add returns false for an id already seen. If groups A and B share
					// storage 5, only one trigger batch is queued for storage 5.
					if (earlierUsedExtendedParameterStorages.Add(extendedParametersStorageId))
					{
						Batch rebuildStorageBiuTriggers = RebuildStorageBiuTriggers(Database, extendedParametersStorageId);
						batchList.Add(rebuildStorageBiuTriggers);
					}
				}
			}

			batchList.Execute();
		}

		private static Batch RebuildStorageBiuTriggers(DatabaseGateway database, int storageId)
		{
			var batch = new Batch(database);
			// Each ValueTables member contributes one trigger query. The table name is derived
			// from that member and the storage id.
			foreach (var valueTable in SelroLia.DOCs.Common.Extensions.AdvancedEnumsExtensions.EnumHelper<ValueTables>.AllValues)
			{
				var tableName = ExtendedParameterTypeTables.GetExtendedParameterValuesTableName(valueTable, storageId);
				Query query = CreateExtParametersValueTablesBatchBuilder.BuildBiuTriggerQuery(database, tableName);
				batch.AddQuery(query);
			}
			return batch;
		}

		public override bool Visible => true;
	
		public override string ActionComment => Name;
	}
}
