/*
 * Gathers a snapshot of an SQL Server database and saves, lists and reloads such snapshots as
 * files. CollectDatabaseStatistics builds a ToolkitDatabaseInformation from a series of named
 * repository queries run in one session. Table rows are indexed by name so that later queries can
 * add activity, heap and index details to them. CollectDatabaseStatisticsToFile writes that
 * snapshot to a year folder under a per-database directory. GetStatisticsFilesList and the two
 * loaders read such files back.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseToolkit.ToolkitInformation.Deadlocks;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources.Strings;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.DatabaseToolkit
{
	[DatabasePlatform(DatabaseEngine.MSSQL)]
	public static class DatabaseStatisticsCollector
	{
		#region Константы

		/// <summary>
		/// File extension used when saving snapshots and as the search mask when listing them.
		/// </summary>
		private const string StatisticsExtension = ".statistics";
		/// <summary>
		/// Timestamp pattern for snapshot file names, so a name sorts in the same order as the time
		/// it was saved.
		/// </summary>
		private const string StatisticsFileNameFormat = "yyyy-MM-dd HH-mm-ss";
		private const string StatisticsDirectory = "Statistics";

		#endregion

		#region Функции

		/// <summary>
		/// For servers other than SQL Server, returns only the database and server names with empty
		/// collections. Otherwise each section fills the result in turn. Table and index entries
		/// are matched by name across the queries, so the table-sizes and index-summary sections
		/// must run before the sections that enrich them.
		/// </summary>
		public static ToolkitDatabaseInformation CollectDatabaseStatistics(DatabaseGateway gateway, string databaseName)
		{
			if (gateway == null) throw new ArgumentNullException("gateway");

			var result = new ToolkitDatabaseInformation
			{
				Database = gateway.DatabaseName,
				ServerName = gateway.ServerName,
				Connections = new System.Collections.ObjectModel.ObservableCollection<ToolkitDatabaseConnection>(),
				Files = new System.Collections.ObjectModel.ObservableCollection<ToolkitDatabaseFile>(),
				Tables = new System.Collections.ObjectModel.ObservableCollection<ToolkitTableInformation>(),
				Deadlocks = new System.Collections.ObjectModel.ObservableCollection<ToolkitDeadlockInformation>()
			};

			// Every query below is SQL Server specific, so other engines get the bare result built
			// above.
			if (gateway.DatabaseServer != DatabaseServerType.SqlServer) return result;

			// The cloned gateway targets databaseName, and it is disposed when the block ends.
			using (var dbServerGateway = gateway.Clone(databaseName))
			{
				var serverSummaryQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Summary.Server");
				var databaseSummaryQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Summary.Database");
				var databaseInfoQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Summary.DatabaseInfo");
				var databasesQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Summary.Databases");
				var dbConnectionsQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Summary.DatabaseConnections");

				var tableActivityQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Tables.Activity");
				var tableSizesQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Tables.TableSizes");
				var tableHeapsQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Tables.HeapTables");

				var indexesSummaryQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Indexes.Summary");

				var indexesStatisticsQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Indexes.Statistics");
				var indexesMissedQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Indexes.Missed");
				var indexesMissedFKQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Indexes.MissedInFK");

				var isSystemHealthAvailableQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Summary.IsSystemHealthAvailable");
				// Unlike the other queries, this one gets arguments: the validator mode default,
				// 10080 and databaseName.
				var deadlocksQueryText = Repository.GetQuery(dbServerGateway.DatabaseServer, "Toolkit.Summary.DeadlocksInfo", default(SqlValidatorMode), 10080, databaseName);

				// All reads below share this one session on the cloned gateway.
				using (new DatabaseSession(dbServerGateway))
				{
					// Set before the info query so the cloned gateway's name stays in place if
					// that query returns no rows.
					result.Database = dbServerGateway.DatabaseName;

					using (var dataTable = dbServerGateway.ReadDataTable(databaseInfoQueryText))
					{
						// Only the first row is used; the break ends the loop after it.
						foreach (DataRow row in dataTable.Rows)
						{
							result.ServerName = ValuesHelper.GetStringValue(row, 0, string.Empty);
							result.Database = ValuesHelper.GetStringValue(row, 1, string.Empty);
							result.DataFile = ValuesHelper.GetStringValue(row, 2, string.Empty);
							result.CompatibilityLevel = ValuesHelper.GetInt32Value(row, 3, 0);
							result.CreateDate = ValuesHelper.GetDateTimeValue(row, 4, DateTime.MinValue);
							result.State = ValuesHelper.GetStringValue(row, 5, string.Empty);
							result.RecoveryModel = ValuesHelper.GetStringValue(row, 6, string.Empty);
							break;
						}
					}

					// Reads the DOCs-specific markers through DatabaseInfo, not through a
					// repository query.
					using (var dbInfo = DatabaseInfo.CreateDatabaseInfo(dbServerGateway))
					{
						result.IsDOCsDatabase = dbInfo.IsDOCsDatabase;
						result.DatabaseDOCsVersion = dbInfo.DatabaseVersion;
					}

					using (var dataTable = dbServerGateway.ReadDataTable(databaseSummaryQueryText))
					{
						result.Files = result.Files ?? new System.Collections.ObjectModel.ObservableCollection<ToolkitDatabaseFile>();
						foreach (DataRow row in dataTable.Rows)
						{
							var file = new ToolkitDatabaseFile
							{
								Name = ValuesHelper.GetStringValue(row, 2, string.Empty),
								Size = ValuesHelper.GetStringValue(row, 4, string.Empty),
								MaxSize = ValuesHelper.GetStringValue(row, 5, string.Empty),
								FileType = ValuesHelper.GetStringValue(row, 7, string.Empty)
							};
							result.Files.Add(file);
						}
					}

					using (var dataTable = dbServerGateway.ReadDataTable(dbConnectionsQueryText))
					{
						result.Connections = result.Connections ?? new System.Collections.ObjectModel.ObservableCollection<ToolkitDatabaseConnection>();
						foreach (DataRow row in dataTable.Rows)
						{
							var connection = new ToolkitDatabaseConnection
							{
								ServerName = ValuesHelper.GetStringValue(row, 0, string.Empty),
								DatabaseName = ValuesHelper.GetStringValue(row, 1, string.Empty),
								Connections = ValuesHelper.GetInt32Value(row, 2, 0),
								Login = ValuesHelper.GetStringValue(row, 3, string.Empty),
								LoginTime = ValuesHelper.GetDateTimeValue(row, 4, DateTime.Now),
								LastBatch = ValuesHelper.GetDateTimeValue(row, 5, DateTime.Now)
							};
							result.Connections.Add(connection);
						}
					}

					// Tables are looked up by TableName only. Two schemas with the same table name
					// both go into result.Tables, but the dictionary keeps the later one, and
					// later sections update only that one.
					var tables = new Dictionary<string, ToolkitTableInformation>();
					using (var dataTable = dbServerGateway.ReadDataTable(tableSizesQueryText))
					{
						result.Tables = result.Tables ?? new System.Collections.ObjectModel.ObservableCollection<ToolkitTableInformation>();
						foreach (DataRow row in dataTable.Rows)
						{
							var table = new ToolkitTableInformation
							{
								SchemaName = ValuesHelper.GetStringValue(row, 0, string.Empty),
								TableName = ValuesHelper.GetStringValue(row, 1, string.Empty),
								RowsCount = ValuesHelper.GetInt32Value(row, 2, 0),
								Reserved = ValuesHelper.GetInt64Value(row, 3, 0),
								DataSize = ValuesHelper.GetInt64Value(row, 4, 0),
								IndexSize = ValuesHelper.GetInt64Value(row, 5, 0),
								Unused = ValuesHelper.GetInt64Value(row, 6, 0)
							};
							result.Tables.Add(table);
							tables[table.TableName] = table;
						}
					}

					// Activity rows for tables not returned by the sizes query are ignored.
					using (var dataTable = dbServerGateway.ReadDataTable(tableActivityQueryText))
					{
						foreach (DataRow row in dataTable.Rows)
						{
							var tableName = ValuesHelper.GetStringValue(row, 3, string.Empty);
							ToolkitTableInformation foundTable;
							var table = tables.TryGetValue(tableName, out foundTable) ? foundTable : null;
							if (table != null)
							{
								table.Reads = ValuesHelper.GetInt64Value(row, 4, 0);
								table.Writes = ValuesHelper.GetInt64Value(row, 5, 0);
								table.ReadWrites = ValuesHelper.GetInt64Value(row, 6, 0);
								table.SampleDays = ValuesHelper.GetDoubleValue(row, 7, 0);
							}
						}
					}

					// Only adds type and creation date to tables already known, and skips
					// unmatched rows.
					using (var dataTable = dbServerGateway.ReadDataTable(tableHeapsQueryText))
					{
						foreach (DataRow row in dataTable.Rows)
						{
							var tableName = ValuesHelper.GetStringValue(row, 3, string.Empty);
							ToolkitTableInformation foundTable;
							var table = tables.TryGetValue(tableName, out foundTable) ? foundTable : null;
							if (table != null)
							{
								table.TableType = ValuesHelper.GetStringValue(row, 4, string.Empty);
								table.CreateDate = ValuesHelper.GetDateTimeValue(row, 6, DateTime.MinValue);
							}
						}
					}

					// Index entries are keyed as "table.index", for example "Orders.PK_Orders", so
					// the statistics query can find the entry the summary query created.
					var indexes = new Dictionary<string, ToolkitIndexInformation>();
					using (var dataTable = dbServerGateway.ReadDataTable(indexesSummaryQueryText))
					{
						foreach (DataRow row in dataTable.Rows)
						{
							var tableName = ValuesHelper.GetStringValue(row, 0, string.Empty);
							if (tableName == null) continue;

							ToolkitTableInformation foundTable;
							var table = tables.TryGetValue(tableName, out foundTable) ? foundTable : null;
							if (table != null)
							{
								table.Indexes = table.Indexes ?? new System.Collections.ObjectModel.ObservableCollection<ToolkitIndexInformation>();
								var index = new ToolkitIndexInformation
								{
									TableName = tableName,
									IndexName = ValuesHelper.GetStringValue(row, 1, string.Empty),
									IndexType = ValuesHelper.GetStringValue(row, 2, string.Empty),
									IsDisabled = ValuesHelper.GetInt32Value(row, 3, 0) != 0,
									IsPK = ValuesHelper.GetInt32Value(row, 4, 0) != 0,
								};
								// Rows with a blank index name are dropped before they are added
								// to the table or the dictionary.
								if (string.IsNullOrWhiteSpace(index.IndexName))
								{
									continue;
								}
								table.Indexes.Add(index);
								indexes[index.TableName + "." + index.IndexName] = index;
							}
						}
					}

					using (var dataTable = dbServerGateway.ReadDataTable(indexesStatisticsQueryText))
					{
						foreach (DataRow row in dataTable.Rows)
						{
							var tableName = ValuesHelper.GetStringValue(row, 1, string.Empty);
							ToolkitTableInformation foundTable;
							var table = tables.TryGetValue(tableName, out foundTable) ? foundTable : null;
							if (table != null)
							{
								table.Indexes = table.Indexes ?? new System.Collections.ObjectModel.ObservableCollection<ToolkitIndexInformation>();
								var indexName = ValuesHelper.GetStringValue(row, 2, string.Empty);
								if (string.IsNullOrWhiteSpace(indexName))
								{
									continue;
								}
								// If the summary query did not report an index, a new entry is
								// created here and added to both the table and the dictionary.
								var index = indexes.ContainsKey(tableName + "." + indexName) ? indexes[tableName + "." + indexName] : null;
								if (index == null)
								{
									index = new ToolkitIndexInformation { TableName = tableName, IndexName = indexName };
									table.Indexes.Add(index);
									indexes[index.TableName + "." + index.IndexName] = index;
								}

								index.RowsCount = ValuesHelper.GetInt32Value(row, 3, 0);
								index.Seeks = ValuesHelper.GetInt32Value(row, 4, 0);
								index.Scans = ValuesHelper.GetInt32Value(row, 5, 0);
								index.Lookups = ValuesHelper.GetInt32Value(row, 6, 0);
								index.Reads = ValuesHelper.GetInt32Value(row, 7, 0);
								index.Writes = ValuesHelper.GetInt32Value(row, 8, 0);
								index.LastScan = ValuesHelper.GetDateTimeValue(row, 9, DateTime.MinValue);
								index.LastWrite = ValuesHelper.GetDateTimeValue(row, 10, DateTime.MinValue);
								// These columns overwrite IsPK, IsDisabled and IndexType that the
								// summary query already set for the same index.
								index.IsPK = ValuesHelper.GetBooleanValue(row, 18, false);
								index.IsDisabled = ValuesHelper.GetBooleanValue(row, 19, false);
								index.IsUnique = ValuesHelper.GetBooleanValue(row, 20, false);
								index.IsUniqueConstraint = ValuesHelper.GetBooleanValue(row, 21, false);
								index.IndexType = ValuesHelper.GetStringValue(row, 22, string.Empty);
							}
						}
					}

					// Deadlock data is optional. A failure here is only logged as a warning, and
					// the result collected so far is still returned.
					try
					{
						// Deadlocks are read only when this check returns exactly 1.
						if (new RawQuery(dbServerGateway, isSystemHealthAvailableQueryText, true).ExecuteInt(false) == 1)
						{
							using (var dataTable = dbServerGateway.ReadDataTable(deadlocksQueryText))
							{
								result.Deadlocks = result.Deadlocks ?? new System.Collections.ObjectModel.ObservableCollection<ToolkitDeadlockInformation>();
								foreach (DataRow row in dataTable.Rows)
								{
									// Column 12 holds deadlock XML text, and each parsed entry is
									// appended to result.Deadlocks.
									DeadlocksXmlReader.ReadDeadlockInformation(ValuesHelper.GetStringValue(row, 12, string.Empty))
										.ForEach(dlInfo => result.Deadlocks.Add(dlInfo));
								}
							}
						}
					}
					catch (Exception e)
					{
						ToolkitLogger.NLog.Warn(e, Strings.Texts.DeadlocksInfoNotAvailable);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Returns false when the server is not local or when any step throws. Otherwise the
		/// snapshot goes to path\databaseName\Statistics\&lt;current year&gt;\&lt;yyyy-MM-dd
		/// HH-mm-ss&gt;.statistics and the method returns true.
		/// </summary>
		public static bool CollectDatabaseStatisticsToFile(DatabaseGateway gateway, string databaseName, string path)
		{
			// Копирование не работает с удаленного компьютера
			if (!WindowsHelper.IsComputerNameLocal(gateway.ServerName))
				return false;

			// Trailing backslashes are trimmed from path before the parts are joined.
			var pathToSave = Path.Combine(path.TrimEnd('\\'), databaseName, StatisticsDirectory, DateTime.Now.Year.ToString());

			try
			{
				Directory.CreateDirectory(pathToSave);
				var fileToSave = Path.Combine(pathToSave, DateTime.Now.ToString(StatisticsFileNameFormat) + StatisticsExtension);
				// Collection runs inside the try, so query failures are also logged and reported
				// as false.
				var statistics = CollectDatabaseStatistics(gateway, databaseName);
				SaveDatabaseStatistics(fileToSave, statistics);
			}
			catch (Exception e)
			{
				// The warning names the target folder, so the log shows where the save was
				// attempted.
				var message = Strings.Texts.CollectDatabaseStatisticsToFile_Error + ". " + string.Format(Strings.Texts.CollectDatabaseStatisticsToFile_Folder, pathToSave);
				ToolkitLogger.NLog.Warn(e, message);
				return false;
			}

			return true;
		}

		/// <summary>
		/// A null snapshot writes nothing and leaves no file behind.
		/// </summary>
		public static void SaveDatabaseStatistics(string fileName, ToolkitDatabaseInformation statistics)
		{
			if (statistics == null)
				return;

			BinarySerializerHelper.SaveBinary(fileName, statistics, null);
		}

		/// <summary>
		/// Returns null when the file is missing or cannot be read back as
		/// ToolkitDatabaseInformation, so callers test for null instead of catching exceptions.
		/// </summary>
		public static ToolkitDatabaseInformation LoadDatabaseStatistics(string statisticsFile)
		{
			FileInfo fInfo = new FileInfo(statisticsFile);
			if (!fInfo.Exists)
			{
				return null;
			}

			try
			{
				return BinarySerializerHelper.OpenBinary<ToolkitDatabaseInformation>(statisticsFile, null);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// Reads the gzip form: the archive is extracted into a unique folder under the session
		/// temp directory, and the first extracted file is read as XML. The folder is deleted on
		/// every exit path.
		/// </summary>
		public static ToolkitDatabaseInformation LoadDatabaseStatisticsOld(string statisticsFile)
		{
			FileInfo fInfo = new FileInfo(statisticsFile);
			if (!fInfo.Exists)
			{
				return null;
			}

			string tempRoot = FilesManager.SessionTempDirectory;
			string tempDir = Path.Combine(tempRoot, Guid.NewGuid().ToString());
			try
			{
				Directory.CreateDirectory(tempDir);
				GZipHelper.DecompressToDirectory(statisticsFile, tempDir);
				DirectoryInfo dInfo = new DirectoryInfo(tempDir);
				// Only the first file found is read. An empty archive yields null.
				FileInfo[] files = dInfo.GetFiles("*.*", SearchOption.TopDirectoryOnly);
				if (files.Length == 0)
				{
					return null;
				}

				using (FileStream fileStream = File.OpenRead(files[0].FullName))
				using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(fileStream, new System.Xml.XmlReaderSettings { XmlResolver = null }))
				{
					System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(ToolkitDatabaseInformation));
					return s.Deserialize(reader) as ToolkitDatabaseInformation;
				}
			}
			catch (Exception)
			{
				return null;
			}
			finally
			{
				Directory.Delete(tempDir, true);
			}
		}

		public static List<string> GetStatisticsFilesList(string statisticsDir, bool orderByAsc = false, int? year = null)
		{
			// A year of 2017 or later narrows the search to that year's subfolder. A null year, or
			// an earlier one, searches the whole directory.
			var path = year != null && year >= 2017 ? Path.Combine(statisticsDir, year.Value.ToString()) : statisticsDir;
			if (!Directory.Exists(path))
				return new List<string>();

			try
			{
				// Subfolders are searched too, so a search from the root covers every year folder.
				var files = Directory.GetFiles(path, "*" + StatisticsExtension, SearchOption.AllDirectories);
				// Paths sort as strings. Year folders and timestamp names have a fixed width, so
				// this order follows save time, newest first by default.
				return orderByAsc ? files.OrderBy(f => f).ToList() : files.OrderByDescending(f => f).ToList();
			}
			catch
			{
				// Any listing error gives an empty list, the same as a missing directory.
				return new List<string>();
			}
		}

		#endregion
	}
}
