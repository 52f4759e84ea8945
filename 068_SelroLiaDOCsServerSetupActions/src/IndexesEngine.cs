/*
 * Adds an index only when its table and columns exist. CreateIndex checks through shared caches
 * that the table exists, then that every key column and every included column exists, and returns
 * silently at the first failed check. If all checks pass, it describes the index in an IndexInfo
 * and runs an AddCustomIndexAction on the setup group's database. CheckAllFieldsExists is the
 * column check it uses for both lists.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public static partial class SystemObjectsActionsFactory
	{
		public static partial class Tables
		{
			private static class IndexesEngine
			{
				public static bool CheckAllFieldsExists(DatabaseGateway database, string tableName, IList<string> fields)
				{
					// A null or empty list counts as satisfied, so an absent include list does not
					// block the index.
					if (fields == null || fields.Count == 0)
					{
						return true;
					}

					return fields.TrueForAll(
						field => TableColumnsExistCache.Instance.CheckColumnExists(database, tableName, field, true));
				}

				public static void CreateIndex(SetupActionGroup actions, string tableName, string indexPartialName, bool isClustered, bool isUnique, IList<string> fields, IList<string> includeFields, string indexPrefix = "IX_")
				{
					var database = actions.Database;

					if (!TableExistCache.Instance.CheckTableExists(database, tableName))
					{
						return;
					}

					if (!CheckAllFieldsExists(database, tableName, fields))
					{
						return;
					}

					if (!CheckAllFieldsExists(database, tableName, includeFields))
					{
						return;
					}

					// The name comes from DbSystemObjectsNameFactory, using the table, the partial
					// name and the prefix (IX_ by default). Key columns keep the order given, and
					// a null include list leaves IncludedFields null.
					var tableIndexInfo = new IndexInfo
					{
						Clustered = isClustered,
						Name = DbSystemObjectsNameFactory.GenerateIndexName(database.Schema, database.DatabaseServer, database.ServerVersion, tableName, indexPartialName, true, indexPrefix),
						Unique = isUnique,
						Fields = new List<IndexFieldInfo>(fields.Select(field => new IndexFieldInfo { FieldName = field })),
						IncludedFields = includeFields?.Select(field => new IndexIncludedFieldInfo { FieldName = field }).ToList()
					};

					var addIndexAction = new AddCustomIndexAction(tableName, tableIndexInfo)
					{
						Database = database
					};

					// The action gets the same database the checks used, so the checks and the
					// creation refer to one target.
					addIndexAction.Run();
				}
			}
		}
	}
}
