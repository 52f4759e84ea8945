/*
 * Builds the query that finds repeated master or slave keys in a link table, and holds preset
 * results that can replace it. GetTableRowKeysDuplication returns the preset rows for a table when
 * SetTableRowKeysDuplicationData supplied them. Otherwise it runs the query from
 * GetTableRowKeysDuplicationQuery, which adds a union over the second side for OneToOne.
 * BuildLinkFieldDuplicationQuery groups rows whose versions are 0 by one link field and keeps
 * groups counted more than once. With a Direction column, it also groups by a per-key minimum
 * direction. PostProcessQuery lets platform subclasses adjust each finished query.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using static SelroLia.DOCs.DatabaseObjects.Fields;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
	internal abstract partial class LinkTableRelationsDiagnostics : DatabaseDiagnostics
	{
		private const string _minDirection = "min_direction";

		/// <summary>
		/// Null until SetTableRowKeysDuplicationData is called. While it is null, every table is
		/// queried.
		/// </summary>
		private Dictionary<string, IEnumerable<IQueryResultRecord>> _tableRowKeysDuplication;

		/// <summary>
		/// Result column aliases. LinkField names the grouped key in both the outer query and the
		/// Direction subquery, and it is also the join column. KeysCount names that key's count.
		/// </summary>
		internal const string LinkField = "link_field";
		internal const string KeysCount = "keys_count";

		protected internal LinkTableRelationsDiagnostics() : base(DatabaseDiagnosticsTypes.LinkTableRelationsDiagnostics) {  }

		/// <summary>
		/// Other server types throw PlatformNotSupportedException, as in the sequence diagnostics.
		/// </summary>
		internal static LinkTableRelationsDiagnostics Create(DatabaseServerType serverType)
		{
			return serverType switch
			{
				DatabaseServerType.SqlServer => SqlServerLinkTableRelationsDiagnostics.Create(),
				DatabaseServerType.Oracle => OracleLinkTableRelationsDiagnostics.Create(),
				DatabaseServerType.PostgreSql => PostgreSqlLinkTableRelationsDiagnostics.Create(),
				_ => throw new PlatformNotSupportedException(string.Format("method: \"{0}\"; variable: \"{1}\"; value: \"{2}\"", nameof(Create), nameof(serverType), serverType))
			};
		}

		internal void SetTableRowKeysDuplicationData(Dictionary<string, IEnumerable<IQueryResultRecord>> tableRowKeysDuplication)
		{
			_tableRowKeysDuplication = tableRowKeysDuplication;
		}

		private IEnumerable<IQueryResultRecord> GetTableRowKeysDuplication(DatabaseDiagnosticsContext context, string tableName, LinkType linkType)
		{
			// Once a dictionary is set, a table missing from it makes the indexer throw
			// KeyNotFoundException. A null entry for the table falls back to running the query.
			return _tableRowKeysDuplication?[tableName] ??
				GetTableRowKeysDuplicationQuery(context, tableName, linkType).GetSelectQueryResultData();
		}

		private SelectQueryBuilder GetTableRowKeysDuplicationQuery(DatabaseDiagnosticsContext context, string tableName, LinkType linkType)
		{
			var database = context.DatabaseInfo.Database;
			var linkHasDirection = context.IsTableHasColumn(tableName, "Direction").Value;
			// OneToOne and OneToMany check the slave (Right) key and every other link type checks
			// Left. The flag is 1 for Right and 0 for Left, and Run uses it to tell master from
			// slave violations.
			var linkSystemField = linkType.OneOf(LinkType.OneToOne, LinkType.OneToMany) ? LinkSystemFields.SlaveID : LinkSystemFields.MasterID;
			var master0Slave1Value = (linkSystemField == LinkSystemFields.SlaveID) ? 1 : 0;

			var query = BuildLinkFieldDuplicationQuery(database, tableName, linkSystemField, master0Slave1Value, linkHasDirection);

			// OneToOne also checks the master (Left) key with flag 0, so each table can return up to two
			// rows, one per side.
			if (linkType == LinkType.OneToOne)
			{
				query.AddUnion().AddSelectQuery(BuildLinkFieldDuplicationQuery(database, tableName, LinkSystemFields.MasterID, 0, linkHasDirection));
			}

			return query;
		}

		/// <summary>
		/// Builds a query for a single link field. It returns at most one repeated key, with its
		/// count, among rows whose MasterVersion and SlaveVersion are 0.
		/// </summary>
		private SelectQueryBuilder BuildLinkFieldDuplicationQuery(DatabaseGateway database, string tableName, LinkSystemFields linkSystemField, int master0Slave1Value, bool tableHasDirectionColumn)
		{
			// A fresh alias per call keeps the two unioned halves of a OneToOne query from sharing
			// a subquery alias.
			var minDirectionTableAlias = Guid.NewGuid().ToString();

			var databaseNaming = database.Naming;
			var systemFunctions = database.SystemFunctions;

			var tableDatabaseName = databaseNaming.GetTableName(tableName);
			var equalsOperation = OperationType.Equal.GetOperation();
			var linkFieldDatabaseName = databaseNaming.GetFieldName(tableName, linkSystemField);

			var query = SelectQueryBuilder.Create(tableDatabaseName, database);
			// Top 1 keeps a single repeated key per side, which is enough for Run to report that
			// side. keys_count is that key's row count.
			query.Top = 1;
			query.AddField(tableName, linkSystemField, LinkField).AddValueField(systemFunctions.Count(linkFieldDatabaseName), KeysCount, false)
				.AddValueField(master0Slave1Value, "master_0_slave_1")
				.AddGroup(tableName, linkSystemField)
				.Having.AddTerm(systemFunctions.Count(linkFieldDatabaseName), OperationType.GreaterThan.GetOperation(), 1);

			// Only rows with MasterVersion and SlaveVersion both 0 are counted. The Direction
			// subquery applies the same filter, so both see the same rows.
			query.Where.AddTerm(LinkSystemFields.MasterVersion, equalsOperation, 0).AddTerm(LinkSystemFields.SlaveVersion, equalsOperation, 0);

			if (tableHasDirectionColumn)
			{
				var minDirectionQuery = SelectQueryBuilder.Create(tableDatabaseName, database);

				var directionColumnFieldName = minDirectionQuery.Field(LinkSystemFields.Direction);
				// Per key, the subquery computes Min(Direction) wrapped in NullIfNot with 0, under
				// the min_direction alias. The left outer join keeps every outer row even without
				// a match.
				minDirectionQuery.AddField(tableName, linkSystemField, LinkField).AddValueField(systemFunctions.NullIfNot(systemFunctions.Min(directionColumnFieldName), 0), _minDirection)
					.AddGroup(tableName, linkSystemField);
				minDirectionQuery.Where.AddTerm(LinkSystemFields.MasterVersion, equalsOperation, 0).AddTerm(LinkSystemFields.SlaveVersion, equalsOperation, 0);

				query.AddJoinQuery(minDirectionQuery, minDirectionTableAlias, JoinType.LeftOuter)
					.On.AddTermEquals(tableName, linkSystemField, minDirectionTableAlias, LinkField);
				// Grouping also by IsNull(min_direction, Direction) splits a key whose
				// min_direction is null by each row's own Direction. Example: rows of key 5 with
				// Direction 1 and 2 form two groups of 1 and fail HAVING, while a non-null
				// min_direction keeps them as one group of 2.
				query.AddGroup(systemFunctions.IsNull(databaseNaming.GetFieldName(minDirectionTableAlias, _minDirection),
					databaseNaming.GetFieldName(tableName, directionColumnFieldName)));
			}

			// Every built query passes through PostProcessQuery, which returns it unchanged unless
			// a subclass overrides it.
			return PostProcessQuery(query);
		}

		protected virtual SelectQueryBuilder PostProcessQuery(SelectQueryBuilder query)
		{
			return query;
		}
	}
}
