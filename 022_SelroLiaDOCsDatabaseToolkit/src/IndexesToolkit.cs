using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.ServerResources;
using Repository = SelroLia.DOCs.Queries.Repository;

namespace SelroLia.DOCs.DatabaseToolkit
{
	public static class IndexesToolkit
	{
		/// <summary>
		/// Получить суммарную информацию о всех индексах базы данных.
		/// </summary>
		/// <param name="gateway"> Объект шлюза для работы с базой данных. </param>
		/// <param name="databaseName"> Название базы данных. </param>
		/// <returns> Возвращает список всех имеющихся индексов в базе данных. </returns>
		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		public static List<ToolkitIndexInformation> GetDatabaseIndexesSummary(DatabaseGateway gateway, string databaseName = null)
		{
			// Throws unless the gateway's server matches the DatabasePlatform attribute on this
			// method.
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);
			
			List<ToolkitIndexInformation> tableIndices = new List<ToolkitIndexInformation>();

			// A null databaseName means the gateway's own database; the clone is disposed here and
			// the caller's gateway stays open.
			using (DatabaseGateway gate = gateway.Clone(databaseName ?? gateway.DatabaseName))
			{
				string idxSummaryQuery = Repository.GetQuery(gate.DatabaseServer, "Toolkit.Indexes.Summary");

				using (DataTable idxSummary = gate.ReadDataTable(idxSummaryQuery, null, 0, 0))
				{
					foreach (DataRow row in idxSummary.Rows)
					{
						// Rows with an empty table or index name yield null and are skipped.
						ToolkitIndexInformation indexInfo = ReadToolkitIndexInformationSummaryFromDataRow(row);
						if (indexInfo != null)
						{
							tableIndices.Add(indexInfo);
						}
					}
				}
			}

			return tableIndices;
		}

		/// <summary>
		/// Получить статистику по всем индексам.
		/// </summary>
		/// <param name="gateway"> Объект шлюза для работы с базой данных. </param>
		/// <param name="databaseName"> Название базы данных. </param>
		/// <returns> Возвращает список информации по всем индексам базы данных. </returns>
		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		public static List<ToolkitIndexInformation> GetDatabaseIndexesStatistic(DatabaseGateway gateway, string databaseName = null)
		{
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

			List<ToolkitIndexInformation> tableIndices = new List<ToolkitIndexInformation>();

			using (DatabaseGateway gate = gateway.Clone(databaseName ?? gateway.DatabaseName))
			{
				string idxStatQuery = Repository.GetQuery(gate.DatabaseServer, "Toolkit.Indexes.Statistics");

				using (DataTable idxStats = gate.ReadDataTable(idxStatQuery, null, 0, 0))
				{
					foreach (DataRow row in idxStats.Rows)
					{
						ToolkitIndexInformation indexInfo = ReadToolkitIndexInformationStatisticsFromDataRow(row);
						if (indexInfo != null)
						{
							tableIndices.Add(indexInfo);
						}
					}
				}
			}

			// Sorted by table name only; order within a table follows the query.
			return tableIndices.OrderBy(i => i.TableName).ToList();
		}

		/// <summary>
		/// Получить список неэффекивных индексов в заданной базе данных.
		/// </summary>
		/// <param name="gateway"> Объект шлюза для работы с базой данных. </param>
		/// <param name="databaseName"> Название базы данных. </param>
		/// <returns> Возвращает список неэффективных индексов. </returns>
		[DatabasePlatform(DatabaseEngine.PostgreSql)]
		public static List<ToolkitIndexInformation> FindIneffectiveIndexes(DatabaseGateway gateway, string databaseName)
		{
			DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);
			
			// Only enabled indexes that can be disabled are kept, heaviest writers first, then by
			// row count.
			List<ToolkitIndexInformation> result = GetDatabaseIndexesStatistic(gateway, databaseName)
				.Where(indexInfo => !indexInfo.IsDisabled && indexInfo.CanBeDisabled)
				.OrderByDescending(i => i.Writes)
				.ThenByDescending(i => i.RowsCount)
				.ToList();

			return result;
		}

		/// <summary>
		/// Получить список неэффективных индексов в базе данных Microsoft SQL Server.
		/// </summary>
		/// <param name="database"> Объект шлюза для работы с базой данных. </param>
		/// <param name="databaseName"> Название базы данных. </param>
		/// <returns> Возвращает список неэффективных индексов. </returns>
		[DatabasePlatform(DatabaseEngine.MSSQL)]
		public static List<InefficentIndexInfo> ReadIneffectiveIndexesListSqlServer(DatabaseGateway database, string databaseName)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database, null);
			
			// On any other server an empty list is returned rather than an exception.
			if (database.DatabaseServer != DatabaseServerType.SqlServer)
			{
				return new List<InefficentIndexInfo>(0);
			}
			
			using (DatabaseGateway gate = database.Clone(databaseName ?? database.DatabaseName))
			{
				using (DatabaseSession session = new DatabaseSession(gate))
				{
					string inefficentIdsQuery = Repository.GetQuery(gate.DatabaseServer, "Toolkit.Indexes.Inefficent");
					string query = session.Database.Preprocessor.PreprocessSql(inefficentIdsQuery);
					
					RawQuery rawQuery = new RawQuery(session.Database, query, true);

					List<InefficentIndexInfo> inefficentIndices = rawQuery.ExecuteTypedList<InefficentIndexInfo>();
					return inefficentIndices;
				}
			}
		}
		
		/// <summary>
		/// Отключить неэффекивные индексы в заданной базе данных.
		/// </summary>
		/// <param name="gateway"> Объект шлюза для работы с базой данных. </param>
		/// <param name="databaseName"> Название базы данных. </param>
		/// <param name="disable"> Признак отключения. </param>
		/// <returns> Возвращает список неэффективных индексов. </returns>
		public static List<ToolkitIndexInformation> DisableIneffectiveIndexes(DatabaseGateway gateway, string databaseName, bool disable = true)
		{
			if (gateway == null)
			{
				throw new ArgumentNullException(nameof(gateway));
			}
			
			// Returns an empty list unless the server is PostgreSQL, since
			// FindIneffectiveIndexes throws on servers other than PostgreSQL.
			if (gateway.DatabaseServer != DatabaseServerType.PostgreSql)
			{
				return new List<ToolkitIndexInformation>();
			}
			
			// Unlike the other methods, databaseName is passed through without falling back to the
			// gateway's database name.
			using (DatabaseGateway gate = gateway.Clone(databaseName))
			{
				using (DatabaseSession session = new DatabaseSession(gate, "DisableIndexes"))
				{
					List<ToolkitIndexInformation> indices = FindIneffectiveIndexes(gate, databaseName);
					if (indices.Count == 0)
					{
						// With nothing to change, returns before any batch runs or commit happens.
						return indices;
					}

					Batch batch = new Batch(gate);

					foreach (ToolkitIndexInformation index in indices)
					{
						// The same disable flag is applied to every index: true disables, false
						// re-enables.
						batch.AddQuery(DisableTableIndexesQueryBuilder.Create(index.TableName, index.IndexName, disable, gate));
					}
					
					batch.Execute();
					
					// Commit follows the batch so all index changes are applied together in the
					// session.
					session.Commit();
					
					return indices;
				}
			}
		}
		
		/// <summary>
		/// Отключить неэффекивные индексы SQL Server в заданной базе данных.
		/// </summary>
		/// <param name="database"> Объект шлюза для работы с базой данных. </param>
		/// <param name="databaseName"> Название базы данных. </param>
		/// <param name="inefficentIndices"> Параметры идексов. </param>
		/// <param name="disable"> Признак отключения. </param>
		[DatabasePlatform(DatabaseEngine.MSSQL)]
		public static void DisableIneffectiveIndexesSqlServer(DatabaseGateway database, string databaseName, List<InefficentIndexInfo> inefficentIndices, bool disable = true)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database, null);
			ArgumentsValidator.ThrowIfCollectionIsNull(inefficentIndices, nameof(inefficentIndices));

			if (database.DatabaseServer != DatabaseServerType.SqlServer)
			{
				return;
			}
			
			using (DatabaseGateway gate = database.Clone(databaseName ?? database.DatabaseName))
			{
				using (DatabaseSession session = new DatabaseSession(gate))
				{
					Batch batch = new Batch(gate);

					foreach (InefficentIndexInfo indexInfo in inefficentIndices)
					{
						batch.AddQuery(DisableTableIndexesQueryBuilder.Create(indexInfo.Table, indexInfo.Index, disable, gate));
					}
					
					batch.Execute();
					
					session.Commit();
				}
			}
		}
		
		/// <summary>
		/// Summary columns: 0 table, 1 index, 2 type, 3 disabled flag, 4 primary key flag; nonzero
		/// integers mean true.
		/// </summary>
		private static ToolkitIndexInformation ReadToolkitIndexInformationSummaryFromDataRow(DataRow row)
		{
			string tableName = row.GetStringValue(0);
			if (string.IsNullOrWhiteSpace(tableName))
			{
				return null;
			}

			string indexName = row.GetStringValue(1);
			if (string.IsNullOrWhiteSpace(indexName))
			{
				return null;
			}

			return new ToolkitIndexInformation
			{
				TableName = tableName,
				IndexName = indexName,
				IndexType = row.GetStringValue(2),
				IsDisabled = row.GetInt32Value(3) != 0,
				IsPK = row.GetInt32Value(4) != 0
			};
		}
		
		/// <summary>
		/// Statistics columns are read by fixed positions 1-10 and 18-22; a row is skipped only
		/// when its index name is blank, while a blank table name is kept.
		/// </summary>
		private static ToolkitIndexInformation ReadToolkitIndexInformationStatisticsFromDataRow(DataRow row)
		{
			string tableName = row.GetStringValue(1);
			string indexName = row.GetStringValue(2);
			if (string.IsNullOrWhiteSpace(indexName))
			{
				return null;
			}

			DateTime lastScan = row.GetDateTimeValue(9);
			DateTime lastWrite = row.GetDateTimeValue(10);

			return new ToolkitIndexInformation
			{
				TableName = tableName,
				IndexName = indexName,
				RowsCount = row.GetInt32Value(3),
				Seeks = row.GetInt32Value(4),
				Scans = row.GetInt32Value(5),
				Lookups = row.GetInt32Value(6),
				Reads = row.GetInt32Value(7),
				Writes = row.GetInt32Value(8),
				LastScan = lastScan,
				LastWrite = lastWrite,
				IsPK = row.GetBooleanValue(18),
				IsDisabled = row.GetBooleanValue(19),
				IsUnique = row.GetBooleanValue(20),
				IsUniqueConstraint = row.GetBooleanValue(21),
				IndexType = row.GetStringValue(22),
			};
		}
	}
}
