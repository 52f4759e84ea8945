/*
 * Brings a table's non-clustered, non-unique indexes in line with the reference table description
 * for its category. Run skips missing or unnamed tables. RebuildTableIndexes then compares the
 * live indexes against the reference in three steps of increasing detail and stops at the first
 * one showing no difference. Otherwise it drops the surplus indexes and creates the missing ones
 * in a single batch.
 */
using System.Linq;
using System.Data;
using SelroLia.DOCs.Common.Comparers;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseToolkit;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class RestoreTableIndexesAction : SetupAction
	{
		private readonly string _tableName;
		private readonly string _tableCategory;

		public RestoreTableIndexesAction(string tableName, string tableCategory)
		{
			_tableName = tableName;
			_tableCategory = tableCategory;
		}

		protected override void Run(DatabaseSession session)
		{
			if (string.IsNullOrEmpty(_tableName) || !TableExistCache.Instance.CheckTableExists(session.Database, _tableName))
			{
				return;
			}

			RebuildTableIndexes(session.Database, _tableName, _tableCategory);
		}

		private static void RebuildTableIndexes(DatabaseGateway database, string tableName, string tableCategory)
		{
			var currentTableInfo = DatabaseTablesToolkit.ReadTableInfo(database, tableName);
			var tableInfoRes = DatabaseToolkit.Helpers.TableInfoReader.Read(database, tableName, tableCategory);
			// If either description cannot be read, nothing is changed.
			if (currentTableInfo == null || tableInfoRes == null)
			{
				return;
			}

			if (currentTableInfo.IsIdenticalTableIndexes(tableInfoRes))
			{
				return;
			}

			// Clustered and unique indexes are filtered out on both sides, so they are never
			// dropped or created here.
			var currentIndexes = currentTableInfo.Indexes.Where(index => !index.Clustered && !index.Unique);
			var resIndexes = tableInfoRes.Indexes.Where(index => !index.Clustered && !index.Unique);
			if (currentIndexes.IsIdenticalIndexLists(resIndexes))
			{
				return;
			}
			
			// Equality is IsIdenticalIndexes, so an index whose definition changed appears in both
			// lists. It is dropped and then recreated.
			var removeIndexes = currentIndexes.Except(resIndexes, new LambdaEqualityComparer<IndexInfo>((indexDb, indexRes) => indexDb.IsIdenticalIndexes(indexRes)));
			var createIndexes = resIndexes.Except(currentIndexes, new LambdaEqualityComparer<IndexInfo>((indexRes, indexDb) => indexRes.IsIdenticalIndexes(indexDb)));

			var processIndexesBatch = new Batch(database);
			// Drops are queued before creates, so a changed index with the same name is removed
			// before its new form is added.
			removeIndexes.ForEach(index =>
			{
				processIndexesBatch.AddQuery(new DropIndexQueryBuilder(tableName, index.Name, false, database));
			});

			createIndexes.ForEach(index =>
			{
				processIndexesBatch.AddQuery(CreateIndexQueryBuilder.Create(tableInfoRes, index, database));
			});

			// All drops and creates run together as one batch.
			processIndexesBatch.Execute("RebuildTableIndexes", IsolationLevel.Unspecified);
        }

		public override bool Visible => false;

		public override string ActionComment => SelroLia.DOCs.ServerResources.Strings.Texts.RestoreTableIndexesAction;
	}
}
