/*
 * Answers catalog questions about database objects: it lists all table names, checks whether a
 * table, view, column, index, constraint, trigger or sequence exists, and finds the table an index
 * belongs to. Each method validates its arguments, opens a session on the gateway and picks a
 * server-specific query by DatabaseServer. It throws PlatformNotSupportedException for any server
 * it does not handle. Existence checks read an integer and treat any value above zero as present.
 * Table, column and index checks also record their result in the matching existence cache, and
 * table and column checks register an after-rollback action that drops the cached entry.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Oracle;
using SelroLia.DOCs.Database.PostgreSql;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.SqlServer;

namespace SelroLia.DOCs.Database.Objects
{
	public static class DatabaseObjectExistQueries
	{
		public static HashSet<string> GetAllTablesName(DatabaseGateway database)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			// The session is disposed when the block exits, whether by return or by exception.
			using (database.CreateSession())
			{
				Query query;

				switch (database.DatabaseServer)
				{
					case DatabaseServerType.SqlServer:
						query = SqlServerExistQueryBuilders.GetAllTablesQuery(database);
						break;

					case DatabaseServerType.Oracle:
						query = OracleExistQueryBuilders.GetAllTablesQuery(database);
						break;

					case DatabaseServerType.PostgreSql:
						query = PostgreSqlExistQueryBuilders.GetAllTablesQuery(database);
						break;

					default:
						throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
				}

				// Names come back as a HashSet, so duplicate names collapse into one entry.
				return query.ExecuteHashSet<string>();
			}
		}

		internal static bool CheckTableExists(DatabaseGateway database, string tableName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));

			using (database.CreateSession())
			{
				var maxTableNameLen = database.GetSystemObjectNameMaxLenUnsafe();

				// The schema part is removed before trimming. For example, with a limit of 30, a
				// 35-character bare name is checked and cached by its first 30 characters.
				tableName = database.Schema.GetTableNameOnly(database.DatabaseServer, tableName);

				if (tableName.Length > maxTableNameLen)
					tableName = tableName.Substring(0, maxTableNameLen);

				bool tableExists;

				switch (database.DatabaseServer)
				{
					case DatabaseServerType.SqlServer:
						{
							tableExists = SqlServerExistQueryBuilders.GetTableExistsQuery(database, tableName).ExecuteInt() > 0;
							break;
						}

					case DatabaseServerType.Oracle:
						{
							tableExists = OracleExistQueryBuilders.GetTableExistsQuery(database, tableName).ExecuteInt() > 0;
							break;
						}

					case DatabaseServerType.PostgreSql:
						{
							tableExists = PostgreSqlExistQueryBuilders.GetTableExistsQuery(database, tableName).ExecuteInt() > 0;
							break;
						}

					default:
						throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
				}

				// The cache key is the stripped and trimmed name, not the caller's original input.
				TableExistCache.Instance.SetTableExists(database, tableName, tableExists);

				// If the surrounding transaction rolls back, the cached entry is removed. The next
				// check then queries the database again instead of reusing a result seen inside
				// the rolled-back work.
				database.AddAfterRollbackAction(() =>
				{

					TableExistCache.Instance.RemoveTable(database, tableName);

				});

				return tableExists;
			}
		}

		/// <summary>
		/// Unlike tables, view names are passed on as given, with no schema stripping or trimming,
		/// and no cache is updated.
		/// </summary>
		public static bool CheckViewExists(DatabaseGateway database, string viewName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (string.IsNullOrEmpty(viewName))
				throw new ArgumentNullException(nameof(viewName));

			using (database.CreateSession())
			{
				Query query;

				switch (database.DatabaseServer)
				{
					case DatabaseServerType.SqlServer:
						{
							query = SqlServerExistQueryBuilders.GetViewExistsQuery(database, viewName);
							break;
						}

					case DatabaseServerType.Oracle:
						{
							query = OracleExistQueryBuilders.GetViewExistsQuery(database, viewName);
							break;
						}

					case DatabaseServerType.PostgreSql:
						{
							query = PostgreSqlExistQueryBuilders.GetViewExistsQuery(database, viewName);
							break;
						}

					default:
						throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
				}

				return query.ExecuteInt() > 0;
			}
		}

		/// <summary>
		/// With cloneConnection true (the default), the check runs on a cloned gateway with its own
		/// session. With false, it runs on the caller's gateway inside whatever session that
		/// gateway already has.
		/// </summary>
		internal static bool CheckFieldExists(
			DatabaseGateway database,
			string tableName,
			string fieldName,
			bool cloneConnection = true)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));

			if (string.IsNullOrEmpty(fieldName))
				throw new ArgumentNullException(nameof(fieldName));

			// The action is registered on the caller's gateway before the query runs. A rollback
			// of the caller's transaction therefore drops the cached column entry even when the
			// check itself ran on a clone.
			database.AddAfterRollbackAction(() =>
			{
				TableColumnsExistCache.Instance.RemoveColumn(database, tableName, fieldName);
			});

			bool result = false;

			// When cloneConnection is false, clone is null. A using over null is allowed and
			// disposes nothing, and connection then falls back to database.
			using (var clone = cloneConnection ? database.Clone() : null)
			{
				var connection = clone ?? database;

				// FixValue receives the connection, the CommandTimeout property name and the
				// long-operation timeout, and it spans the query and cache update inside these
				// using blocks.
				using (new FixValue<int>(connection, nameof(connection.CommandTimeout), Timeouts.LongOperationTimeout))
				using (var localSession = cloneConnection ? connection.CreateSession() : null)
				{
					Query query;

					switch (connection.DatabaseServer)
					{
						case DatabaseServerType.SqlServer:
							{
								query = SqlServerExistQueryBuilders.GetFieldExistsQuery(connection, tableName, fieldName);
								break;
							}

						case DatabaseServerType.Oracle:
							{
								query = OracleExistQueryBuilders.GetFieldExistsQuery(connection, tableName, fieldName);
								break;
							}

						case DatabaseServerType.PostgreSql:
							{
								query = PostgreSqlExistQueryBuilders.GetFieldExistsQuery(connection, tableName, fieldName);
								break;
							}

						default:
							throw new PlatformNotSupportedException(connection.DatabaseServer.EnumToString());
					}

					result = query.ExecuteInt() > 0;

					// The cache is written through the connection that ran the query, which is the
					// clone when cloning.
					TableColumnsExistCache.Instance.SetColumnExists(connection, tableName, fieldName, result);

					// Only a clone's own connection is closed and its local session committed. The
					// caller's gateway is left untouched.
					if (cloneConnection)
					{
						connection.Connection.Close();
						localSession.Commit();
					}
				}
			}

			return result;
		}

		/// <summary>
		/// The result is written to the index existence cache, but unlike the table and column
		/// checks, no rollback action is registered.
		/// </summary>
		public static bool CheckIndexExistsQuery(DatabaseGateway database, string tableName, string indexName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));

			if (string.IsNullOrEmpty(indexName))
				throw new ArgumentNullException(nameof(indexName));

			using (database.CreateSession())
			{
				bool result;
				Query query;

				switch (database.DatabaseServer)
				{
					case DatabaseServerType.SqlServer:
						{
							query = SqlServerExistQueryBuilders.GetIndexExistsQuery(database, tableName, indexName);
							break;
						}

					case DatabaseServerType.Oracle:
						{
							query = OracleExistQueryBuilders.GetIndexExistsQuery(database, tableName, indexName);
							break;
						}

					case DatabaseServerType.PostgreSql:
						{
							query = PostgreSqlExistQueryBuilders.GetIndexExistsQuery(database, tableName, indexName);
							break;
						}

					default:
						throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
				}

				result = query.ExecuteInt() > 0;

				TableIndexExistsCache.Instance.SetIndexExists(database, tableName, indexName, result);

				return result;
			}
		}

		/// <summary>
		/// Only PostgreSQL is handled here; every other server throws. The method returns the
		/// single string value the query yields.
		/// </summary>
		public static string GetIndexTable(DatabaseGateway database, string indexName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (string.IsNullOrEmpty(indexName))
				throw new ArgumentNullException(nameof(indexName));

			using (database.CreateSession())
			{
				Query query;

				switch (database.DatabaseServer)
				{
					case DatabaseServerType.PostgreSql:
						{
							query = PostgreSqlExistQueryBuilders.GetIndexTableQuery(database, indexName);
							break;
						}

					default:
						throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
				}

				return query.ExecuteScalar<string>();
			}
		}

		public static bool CheckConstraintExists(DatabaseGateway database, string tableName, string constraintName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (string.IsNullOrEmpty(tableName))
				throw new ArgumentNullException(nameof(tableName));

			if (string.IsNullOrEmpty(constraintName))
				throw new ArgumentNullException(nameof(constraintName));

			using (database.CreateSession())
			{
				Query query;

				switch (database.DatabaseServer)
				{
					case DatabaseServerType.SqlServer:
						{
							query = SqlServerExistQueryBuilders.GetConstraintExistsQuery(database, tableName, constraintName);
							break;
						}

					case DatabaseServerType.Oracle:
						{
							query = OracleExistQueryBuilders.GetConstraintExistsQuery(database, tableName, constraintName);
							break;
						}

					case DatabaseServerType.PostgreSql:
						{
							query = PostgreSqlExistQueryBuilders.GetConstraintExistsQuery(database, tableName, constraintName);
							break;
						}

					default:
						throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
				}

				return query.ExecuteInt() > 0;
			}
		}

		/// <summary>
		/// Triggers are checked only on Oracle.
		/// </summary>
		public static bool CheckTriggerExists(DatabaseGateway database, string triggerName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (string.IsNullOrEmpty(triggerName))
				throw new ArgumentNullException(nameof(triggerName));

			using (database.CreateSession())
			{
				Query query;

				switch (database.DatabaseServer)
				{
					case DatabaseServerType.Oracle:
						{
							query = OracleExistQueryBuilders.GetTriggerExistsQuery(database, triggerName);
							break;
						}

					default:
						throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
				}

				return query.ExecuteInt() > 0;
			}
		}

		/// <summary>
		/// Sequences are checked only on Oracle, through a SelectQueryBuilder rather than a Query.
		/// </summary>
		public static bool CheckSequenceExists(DatabaseGateway database, string sequenceName)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			if (string.IsNullOrEmpty(sequenceName))
				throw new ArgumentNullException(nameof(sequenceName));

			using (database.CreateSession())
			{
				SelectQueryBuilder query;

				switch (database.DatabaseServer)
				{
					case DatabaseServerType.Oracle:
						{
							query = OracleExistQueries.GetSequenceExistsSql(database, sequenceName);
							break;
						}

					default:
						throw new PlatformNotSupportedException(database.DatabaseServer.EnumToString());
				}

				return query.ExecuteInt() > 0;
			}
		}
	}
}
