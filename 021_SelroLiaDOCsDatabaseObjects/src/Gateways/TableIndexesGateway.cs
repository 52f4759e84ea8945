/*
 * Collects index metadata for the tables behind a parameter group and every group in its tree.
 * GetIndexes loads the tree, and each group goes through CanLoadIndexes, which skips inactive
 * groups, unusable links and links hidden from the requested group's side, then checks that the
 * table exists. For each group that passes, CreateQuery builds a catalog query for the current
 * database server, and ReadTableIndex turns each row into a TableIndex added to one shared list.
 * Every query must return its columns in the order name, enabled flag, size, fragmentation,
 * because they are read by position.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public class TableIndexesGateway : Gateway
	{
		public TableIndexesGateway(DatabaseGateway database, ClientSessionData session)
			: base(database, session)
		{
		}

		/// <summary>
		/// The result is one flat list in tree order, then in reader row order, and it is empty
		/// when no group passes the checks.
		/// </summary>
		public List<TableIndex> GetIndexes(int groupId)
		{
			// One gateway instance is shared by all groups so the link checks below reuse it.
			ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(this);

			ParameterGroupCollection parameterGroups = parameterGroupsGateway.GetParameterGroupTree(groupId, LoadChildParameterGroupsMode.All, false);

			List<TableIndex> indexes = new List<TableIndex>();
			foreach (ParameterGroup parameterGroup in parameterGroups)
			{
				LoadIndexes(groupId, parameterGroup, indexes, parameterGroupsGateway);
			}

			return indexes;
		}

		private bool CanLoadIndexes(int groupId, ParameterGroup parameterGroup, ParameterGroupsGateway groupsGateway)
		{
			if (parameterGroup.ActivityStatus != GroupActivityStatus.Normal)
			{
				return false;
			}
			if (parameterGroup.IsLink)
			{
				if (parameterGroup.IsCorruptedLink || parameterGroup.LinkVisibility == LinkVisibility.None || parameterGroup.LinkType == LinkType.Undefined)
				{
					return false;
				}
				// Проверка не системная ли группа (ParameterGroupType == 4) содержится в ссылке.
				ParameterGroup firstParent = groupsGateway.GetParameterGroup(parameterGroup.MasterGroupId, true);
				ParameterGroup secondParent = groupsGateway.GetParameterGroup(parameterGroup.SlaveGroupId, true);
				// Both ends of a link must resolve, and neither may be a HierarchyTable group.
				if (firstParent == null || secondParent == null || firstParent.GroupType == ParameterGroupType.HierarchyTable ||
					secondParent.GroupType == ParameterGroupType.HierarchyTable)
				{
					return false;
				}
				// Дополнительно смотрим на MasterGroup (замененных родителей).
				while (firstParent != null && firstParent.MasterGroupId != 0)
				{
					firstParent = groupsGateway.GetParameterGroup(firstParent.MasterGroupId, true);
				}
				while (secondParent != null && secondParent.MasterGroupId != 0)
				{
					secondParent = groupsGateway.GetParameterGroup(secondParent.MasterGroupId, true);
				}
				if (firstParent == null || secondParent == null)
				{
					return false;
				}
				// Visibility is judged from the requested group's side: with groupId 10 and a
				// master root of 10, a SlaveOnly link is hidden. If neither root is the requested
				// group, visibility is not checked at all.
				if (firstParent.Key.Id == groupId)
				{
					if (parameterGroup.LinkVisibility == LinkVisibility.SlaveOnly)
					{
						return false;
					}
				}
				else if (secondParent.Key.Id == groupId && parameterGroup.LinkVisibility == LinkVisibility.MasterOnly)
				{
					return false;
				}
			}
			// This existence check is the final gate for link groups and plain groups alike.
			return TableExistCache.Instance.CheckTableExists(Database, parameterGroup.TableName);
		}

		void LoadIndexes(int groupId, ParameterGroup parameterGroup, List<TableIndex> indexes, ParameterGroupsGateway groupsGateway)
		{
			if (!CanLoadIndexes(groupId, parameterGroup, groupsGateway))
			{
				return;
			}
			// The using block disposes the reader even if reading a row throws.
			using (DbDataReader reader = CreateQuery(parameterGroup).ExecuteReader())
			{
				while (reader.Read())
				{
					indexes.Add(ReadTableIndex(parameterGroup, reader));
				}
			}
		}

		RawQuery CreateQuery(ParameterGroup parameterGroup)
		{
			string query;
			// Any other server type throws before a query is built.
			switch (Database.DatabaseServer)
			{
				case DatabaseServerType.SqlServer:
					query = GetSqlText(parameterGroup.TableName);
					break;
				case DatabaseServerType.PostgreSql:
					query = GetPostgreSqlText(parameterGroup.TableName);
					break;
				case DatabaseServerType.Oracle:
					// Oracle filters by the connection schema with its parentheses removed, while
					// the other two queries fix the schema as dbo.
					query = GetOracleText(Database.Schema.RemoveParentheses(), parameterGroup.TableName);
					break;
				default:
					throw new NotSupportedException();
			}
			return new RawQuery(Database, query, true);
		}

		/// <summary>
		/// Doubling single quotes keeps the name inside a SQL string literal; null is returned as
		/// null.
		/// </summary>
		static string EscapeLiteral(string value)
		{
			return value?.Replace("'", "''");
		}

		static string GetSqlText(string tableName)
		{
			tableName = EscapeLiteral(tableName);
			// Size is in bytes: 8 KB pages times 1024, so 3 pages give 24576. COALESCE turns a
			// missing stats row into 0, and the name filter drops heap entries, which have no
			// index name.
			return $@"
SELECT
  i.name AS IndexName,
  i.is_disabled ^ 1 as Enabled,
  COALESCE((
    SELECT SUM(page_count * 8) * 1024
    FROM SYS.DM_DB_INDEX_PHYSICAL_STATS(DB_ID(), OBJECT_ID('dbo.{tableName}'), NULL, NULL, 'DETAILED') AS d
    WHERE d.object_id = i.object_id AND d.index_id = i.index_id
  ), 0) AS IndexSize,
  ISNULL(s.avg_fragmentation_in_percent, 0) AS Fragmentation
FROM sys.indexes AS i
LEFT JOIN sys.dm_db_index_physical_stats(db_id(), object_id('dbo.{tableName}'), NULL, NULL, 'SAMPLED') s
  ON i.index_id = s.index_id AND s.alloc_unit_type_desc = 'IN_ROW_DATA'
WHERE i.object_id = OBJECT_ID('dbo.{tableName}') AND i.name IS NOT NULL";
		}

		static string GetOracleText(string schemaName, string tableName)
		{
			schemaName = EscapeLiteral(schemaName);
			tableName = EscapeLiteral(tableName);
			return $@"
SELECT
  INDEX_NAME AS ""IndexName"",
  1 AS ""Enabled"", -- TODO
  0 AS ""IndexSize"", -- TODO
  0 AS ""Fragmentation"" -- TODO
FROM ALL_INDEXES
WHERE TABLE_OWNER = '{schemaName}' AND TABLE_NAME = '{tableName}' AND INDEX_NAME IS NOT NULL";
		}

		static string GetPostgreSqlText(string tableName)
		{
			// Информация об индексах в БД PostgreSQL разбросана по разным таблицам. Необходимо связать их вместе,
			// чтобы получить информацию об индексах таблиц. Таблицу pg_stats не используем, т.к. она не имеет строку
			// c индексом таблицы при его отсутствии. Остальные 4 таблицы: pg_tables, pg_class, pg_index, pg_stat_all_indexes.
			// PostgreSQL автоматически создает индексы для первичного ключа и для поля с уникальным ограничением в таблице.
			// Фрагментация индексов не вычисляется.
			tableName = EscapeLiteral(tableName);
			// indisvalid is cast to 1 or 0, and pg_relation_size is in bytes. The final filter
			// drops rows that the LEFT JOINs keep for tables that have no indexes.
			return $@"
SELECT
  psai.indexrelname AS ""IndexName"",
  (i.indisvalid)::int AS ""Enabled"",
  pg_relation_size(i.indexrelid) AS ""IndexSize"",
  0 AS ""Fragmentation"" -- TODO
FROM pg_tables t
LEFT JOIN pg_class c
  ON t.tablename = c.relname
LEFT JOIN pg_index i
  ON c.oid = i.indrelid
LEFT JOIN pg_stat_all_indexes psai
  ON i.indexrelid = psai.indexrelid
WHERE
  t.schemaname = 'dbo' and t.tablename = '{tableName}' and psai.indexrelname IS NOT NULL";
		}

		/// <summary>
		/// The group id links each index back to its table's group, and Enable is true only when
		/// the value is exactly 1.
		/// </summary>
		static TableIndex ReadTableIndex(ParameterGroup parameterGroup, DbDataReader reader)
		{
			return new TableIndex()
			{
				GroupId = parameterGroup.Key.Id,
				Name = reader.GetString(0),
				Enable = reader.GetInt32(1) == 1,
				IndexSize = reader.GetInt64(2),
				Fragmentation = reader.GetDouble(3),
			};
		}
	}
}
