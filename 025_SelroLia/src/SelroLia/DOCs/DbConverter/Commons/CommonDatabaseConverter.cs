/*
 * Copies every table of the source database held by the base class into a destination database,
 * which may run on a different server type (SQL Server, Oracle or PostgreSQL). Convert runs the
 * stages in order: it reads and filters the source table list, creates sequences and copies tables
 * in parallel, then builds indexes, foreign keys and stored logic, resets sequences and runs
 * maintenance, checking the cancellation token between stages. Each parallel table task reads the
 * structure through cloned gateways and converts it for the destination server. It then loads rows
 * either with SqlBulkCopy or with a reused parameterised INSERT, whose values
 * FillInsertCommandFrom converts column by column. The isolation-level field is the one piece of
 * instance state the stages share; Convert sets it before any parallel work starts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Identity;
using SelroLia.DOCs.Database.Objects;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;
using Consts = ConsoleCommons.Consts;
using StoredProcedures = SelroLia.DOCs.ServerSetup.Actions.StoredProcedures;
using ArgumentsValidator = SelroLia.DOCs.DatabaseObjects.Gateways.ArgumentsValidator;
using SelroLia.DOCs.ServerSetup.Actions;
using ConsoleCommons;
using DdxTablesInfoReader.Commons.Structure;

namespace SelroLia.DOCs.DbConverter.Commons
{
	/// <summary>
	/// Implements the conversion stages that DatabaseConverter declares. The inherited Database
	/// gateway is always the source, and every method receives the destination gateway as a
	/// parameter.
	/// </summary>
	internal sealed class CommonDatabaseConverter : DatabaseConverter
	{
		/// <summary>
		/// Isolation level for the sessions opened while creating empty tables and sequences,
		/// emptying destination tables and resetting sequences. Convert replaces the default with
		/// Unspecified when the destination is Oracle, before the parallel loops read it.
		/// </summary>
		private IsolationLevel _isolationLevelForCopyTableOperations = IsolationLevel.ReadUncommitted;

		/// <summary>
		/// All state lives in the base class. restoreFromTable and skipRows let a run resume: the
		/// table list starts at that table and that table's first skipRows rows are not copied
		/// again.
		/// </summary>
		public CommonDatabaseConverter(DatabaseGateway database, CancellationToken token, int maxDegreeOfParallelism, DatabaseConverterOptions options, Action<ProgressChangedInfo> progress,
			Action<ProgressChangedInfo> localProgress, Func<string, bool> canConvertTable, DdxTablesInfoCache ddxTablesInfo, string restoreFromTable = default, long skipRows = 0,
			bool preserveSourceDatabaseTablesStructure = false)
			: base(database, token, maxDegreeOfParallelism, options, progress, localProgress, canConvertTable, ddxTablesInfo, restoreFromTable, skipRows, preserveSourceDatabaseTablesStructure)
		{
		}

		/// <summary>
		/// Sequences are created before any rows are copied. Indexes and foreign keys are built
		/// only after all copy tasks have finished and only for tables that exist in the
		/// destination. A cancellation request ends the run at the next check and skips the
		/// remaining stages and the final success message.
		/// </summary>
		public override void Convert(DatabaseGateway toDatabase)
		{
			if (toDatabase.DatabaseServer == DatabaseServerType.Oracle)
			{
				_isolationLevelForCopyTableOperations = IsolationLevel.Unspecified;
			}
			// Process-wide default connection parameters are taken from the destination gateway,
			// and only if nothing has set them before.
			SetDefaultConnectionParameters(toDatabase);
			Progress?.Invoke(new ProgressChangedInfo("Чтение информации о справочниках и группах параметров из исходной базы"));
			// Parameter groups are read from the source only when its ParameterGroups table has
			// the SupportsStructureTypes column, according to the column-existence cache.
			if (TableColumnsExistCache.Instance.CheckColumnExists<SystemTables, SelroLia.DOCs.DatabaseObjects.Fields.ParameterGroups>(Database, SystemTables.ParameterGroups, SelroLia.DOCs.DatabaseObjects.Fields.ParameterGroups.SupportsStructureTypes))
			{
				ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(Database);
				parameterGroupsGateway.GetAllParameterGroups(true, false, true);
			}
			Progress?.Invoke(new ProgressChangedInfo("Чтение списка всех таблиц из исходной базы"));
			var fromDatabaseAllTables = DatabaseTablesToolkit.ReadTablesList(Database);
			// Resuming trims the list so it starts at the restore table. With tables [A, B, C] and
			// RestoreFromTable "B", IndexOf gives 1 and A is removed. A name that is not found
			// (-1) or is already first (0) leaves the list unchanged.
			if (!string.IsNullOrEmpty(RestoreFromTable))
			{
				int index = fromDatabaseAllTables.IndexOf(RestoreFromTable);
				if (index > 0)
				{
					fromDatabaseAllTables.RemoveRange(0, index);
				}
			}
			if (CanConvertTable != null)
			{
				// The optional predicate can exclude tables. Filtering happens after the restore
				// trim, so an excluded restore table still sets the starting point.
				fromDatabaseAllTables.RemoveAll(table => !CanConvertTable(table));
			}
			// Progress total: one step per table plus one for each of the stored-procedure and
			// maintenance stages. For example, 10 tables with both options set give 12.
			int totalCount = fromDatabaseAllTables.Count;
			if (Options.HasFlag(DatabaseConverterOptions.CreateStoredProcs))
			{
				totalCount++;
			}
			if (Options.HasFlag(DatabaseConverterOptions.PerformMaintenanceActions))
			{
				totalCount++;
			}
			if (Options.HasFlag(DatabaseConverterOptions.CreateObligatoryLogic))
			{
				CreateObligatoryLogic(toDatabase);
			}
			Progress?.Invoke(new ProgressChangedInfo("Создание последовательностей"));
			// A one-element array gives the lambdas of both parallel loops a shared, mutable
			// counter. Copy progress therefore continues from where the sequence stage stopped.
			var progressChange = new[] { 0 };
			ParallelOptions options = new ParallelOptions
			{
				CancellationToken = Token,
				MaxDegreeOfParallelism = MaxDegreeOfParallelism
			};
			// Sequences are created only when the destination supports them, in table-name order,
			// with the same degree of parallelism and cancellation token as the copy loop.
			if (toDatabase.Features.IsSupported_Sequences)
			{
				Parallel.ForEach(fromDatabaseAllTables.OrderBy(x => x), options, tableName =>
				{
					Progress?.Invoke(new ProgressChangedInfo($"Создание последовательностей для \"{tableName}\"", progressChange[0]++, totalCount));
					CreateSequences(toDatabase, tableName);
				});
			}
			// Each copy task hands back the converted TableInfo it produced. Tasks add to this
			// list concurrently, so every Add is done under a lock. An entry can be null when a
			// task stopped before conversion.
			List<TableInfo> copiedTables = new List<TableInfo>(fromDatabaseAllTables.Count);
			Parallel.ForEach(fromDatabaseAllTables, options, tableName =>
			{
				Progress?.Invoke(new ProgressChangedInfo($"Копирование таблицы '{tableName}'", progressChange[0]++, totalCount));
				TaskCopyTable(toDatabase, tableName, (ti) =>
				{
					lock (copiedTables)
					{
						copiedTables.Add(ti);
					}
				});
			});
			Progress?.Invoke(new ProgressChangedInfo("Ожидание завершения записи в таблицы"));
			Thread.Sleep(10000);
			if (Options.HasFlag(DatabaseConverterOptions.PerformMaintenanceActions))
			{
				Progress?.Invoke(new ProgressChangedInfo("Обновление системных объектов"));
				// System objects are updated before the cancellation check, so this stage still
				// runs when cancellation was requested during copying.
				UpdateSystemObjects(toDatabase);
			}
			if (Token.IsCancellationRequested)
			{
				return;
			}
			List<TableInfo> tableIdx = new List<TableInfo>(copiedTables.Count);
			List<TableInfo> tablesFk = new List<TableInfo>(copiedTables.Count);
			using (DatabaseSession session = toDatabase.CreateSession())
			{
				// Null entries, unnamed entries and tables missing in the destination are dropped.
				// The rest are sorted by name and sent to the index list, the foreign-key list or
				// both, depending on which collections are non-empty.
				copiedTables.Where(x => x != null && !string.IsNullOrEmpty(x.Name) && x.Exist(session)).OrderBy(x => x.Name)
					.ForEach(x =>
					{
						if ((x.Indexes?.Count ?? 0) > 0)
							tableIdx.Add(x);
						if ((x.ForeignKeys?.Count ?? 0) > 0)
							tablesFk.Add(x);
					});
			}
			Progress?.Invoke(new ProgressChangedInfo("Создание индексов"));
			CreateIndexes(toDatabase, tableIdx);
			if (Token.IsCancellationRequested)
			{
				return;
			}
			Progress?.Invoke(new ProgressChangedInfo("Создание внешних ключей"));
			CreateForeignKeys(toDatabase, tablesFk);
			if (Token.IsCancellationRequested)
			{
				return;
			}
			// This bitmask test is equivalent to the HasFlag checks used above.
			if ((Options & DatabaseConverterOptions.CreateStoredProcs) == DatabaseConverterOptions.CreateStoredProcs)
			{
				Progress?.Invoke(new ProgressChangedInfo("Создание хранимых процедур и функций"));
				CreateStoredProcs(toDatabase);
				if (Token.IsCancellationRequested)
				{
					return;
				}
			}
			Progress?.Invoke(new ProgressChangedInfo("Актуализация последовательностей"));
			// Sequences are reset whatever options are set; ResetSequences itself returns early
			// when the destination cannot reset them.
			ResetSequences(toDatabase);
			if ((Options & DatabaseConverterOptions.PerformMaintenanceActions) == DatabaseConverterOptions.PerformMaintenanceActions)
			{
				Progress?.Invoke(new ProgressChangedInfo("Обязательное обслуживание базы данных"));
				PerformMaintenanceActions(toDatabase);
			}

			Progress?.Invoke(new ProgressChangedInfo("Конвертация успешно завершена"));
		}

		/// <summary>
		/// Static helper: the first gateway to reach it sets the process-wide defaults, and later
		/// calls return without changing them.
		/// </summary>
		private static void SetDefaultConnectionParameters(DatabaseGateway databaseGateway)
		{
			if (DatabaseGateway.DefaultParametersInitialized)
			{
				return;
			}
			DatabaseGateway.SetDefaultConnectionParameters(databaseGateway.DatabaseServer, databaseGateway.ServerName, databaseGateway.UserName, databaseGateway.Password,
				databaseGateway.DatabaseName, databaseGateway.Port);
		}

		/// <summary>
		/// Runs one table's copy inside the parallel loop. The finally block always calls
		/// taskFinished, so the caller receives an entry for every table: the converted TableInfo,
		/// or null when cancellation was already requested, the source table was not found or
		/// reading the source structure failed. An exception from copying still propagates to
		/// Parallel.ForEach after the callback runs.
		/// </summary>
		private void TaskCopyTable(DatabaseGateway toDatabase, string table, Action<TableInfo> taskFinished)
		{
			TableInfo destTable = null;
			try
			{
				if (Token.IsCancellationRequested)
				{
					return;
				}
				TableInfo sourceTable = null;
				// The structure is read through a short-lived clone of the source, so concurrent
				// tasks do not share one source connection.
				using (var srcDatabaseClone = Database.Clone())
					sourceTable = GetTableInfo(srcDatabaseClone, toDatabase, table, false, PreserveSourceDatabaseTablesStructure);
				if (sourceTable == null)
				{
					return;
				}
				// Each task works on its own destination clone, which is disposed in the finally
				// block even when conversion or copying throws.
				DatabaseGateway _toDatabase = toDatabase.Clone();
				try
				{
					// Destination variables are reloaded inside a session on the clone before the
					// structure is converted.
					using (_toDatabase.CreateSession())
						_toDatabase.Features.ReloadDatabaseVariables(_toDatabase.DatabaseName);
					// Between servers of the same type no conversion takes place, and source and
					// destination are the same TableInfo instance.
					destTable = Database.DatabaseServer != _toDatabase.DatabaseServer
						? TableInfoConverter.Convert(sourceTable, _toDatabase, Database.DatabaseServer)
						: sourceTable;
					// Without the ConvertTables option the structure is still read and converted,
					// and it is returned for index and foreign-key creation, but no rows are
					// copied.
					if ((Options & DatabaseConverterOptions.ConvertTables) == DatabaseConverterOptions.ConvertTables)
					{
						CopyTable(_toDatabase, sourceTable, destTable);
					}
				}
				finally
				{
					_toDatabase?.Dispose();
				}
			}
			finally
			{
				taskFinished(destTable);
			}
		}
		/// <summary>
		/// Validates its arguments and reads the reference table structure within a session on
		/// fromDatabase, using the DDX tables cache and the preserve-structure flag. A blank or
		/// whitespace table name throws ArgumentNullException. A table that is not found returns
		/// null unless throwIfNotExists is set, in which case InvalidOperationException is thrown.
		/// </summary>
		internal override TableInfo GetTableInfo(DatabaseGateway fromDatabase, DatabaseGateway toDatabase, string tableName, bool throwIfNotExists, bool preserveSourceDatabaseTablesStructure)
		{
			if (fromDatabase is null)
			{
				throw new ArgumentNullException(nameof(fromDatabase));
			}
			if (toDatabase is null)
			{
				throw new ArgumentNullException(nameof(toDatabase));
			}
			if (string.IsNullOrWhiteSpace(tableName))
			{
				throw new ArgumentNullException(nameof(tableName));
			}
			using (fromDatabase.CreateSession())
			{
				TableInfo sourceTable = DatabaseTablesToolkit.ReadEtalonTableInfo(fromDatabase, tableName, null, true, DdxTablesInfo, preserveSourceDatabaseTablesStructure);
				if (throwIfNotExists && sourceTable == null)
				{
					throw new InvalidOperationException(string.Format(Strings.Texts.TableNotExists, tableName, fromDatabase.DatabaseName));
				}
				return sourceTable;
			}
		}

		/// <summary>
		/// Copies the rows of one table. It first checks that the columns correspond, which can
		/// also turn bulk copy off. It counts the source rows and then, unless resuming, creates
		/// the destination table or empties it. Rows are loaded by bulk copy or by row-by-row
		/// inserts, and finally the table's identity or sequence is reset.
		/// </summary>
		internal override void CopyTable(DatabaseGateway toDatabase, TableInfo sourceTable, TableInfo destTable)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(toDatabase, nameof(toDatabase));
			ArgumentsValidator.ThrowIfTableInfoIsNullOrInvalid(sourceTable, nameof(sourceTable));
			ArgumentsValidator.ThrowIfTableInfoIsNullOrInvalid(destTable, nameof(destTable));

			// Captured by the local CompareColumns, which sets it when column positions differ.
			// Bulk copy maps columns by ordinal position.
			bool disableBulkCopy = false;
			CompareColumns(sourceTable, destTable);
			using (DatabaseGateway from = Database.Clone())
			{
				DateTime startTime = DateTime.Now;
				using (from.CreateSession())
				{
					// The identity column of the destination, if any, is counted by name;
					// otherwise the count query uses "*".
					FieldInfo identityField = destTable.Fields.Find(field => field.Identity);
					string orderByField = identityField?.Name ?? "*";
					SelectQueryBuilder query = SelectQueryBuilder.Create(from.Naming.GetTableName(sourceTable.Name), from);
					query.SelectMode = SelectMode.CountOnly;
					query.SelectAllField = from.Naming.GetFieldName(orderByField);
					long totalRows = query.ExecuteScalar<long>(false);
					string strTotalRows = totalRows == 0 ? totalRows.ToString() : totalRows.ToString(Consts.ConsoleOutputSeparatorFormat, System.Globalization.CultureInfo.CurrentCulture);
					long skipRows = 0;
					// Only the table named as the restore point skips rows. Every other table
					// starts from its first row.
					if (destTable.Name == RestoreFromTable)
					{
						skipRows = SkipRows;
					}
					// On a fresh copy the destination is created if the table-existence cache
					// reports it missing. Otherwise TRUNCATE is tried first and DELETE only if
					// TRUNCATE throws. An exception from either statement is discarded, and the
					// session commits in both cases.
					if (skipRows <= 0)
					{
						if (!TableExistCache.Instance.CheckTableExists(toDatabase, destTable.Name))
						{
							CreateEmptyTable(toDatabase, destTable);
						}
						else
						{
							using (DatabaseSession session = toDatabase.CreateSession(Guid.NewGuid().ToString(), true, _isolationLevelForCopyTableOperations))
							{
								bool truncated = false;
								try
								{
									TruncateQueryBuilder.Create(destTable.Name, toDatabase)
										.ExecuteNonQuery(false, IsolationLevel.Unspecified);
									truncated = true;
								}
								catch
								{
								}
								if (!truncated)
								{
									try
									{
										DeleteQueryBuilder.Create(destTable.Name, toDatabase)
											.ExecuteNonQuery(false, IsolationLevel.Unspecified);
									}
									catch
									{
									}
								}
								session.Commit();
							}
						}
						if (Token.IsCancellationRequested)
						{
							return;
						}
					}
					// An empty source table skips the read-and-insert path but still reaches the
					// sequence reset and the completion message below.
					if (totalRows > 0)
					{
						SelectQueryBuilder sourceQuery = CreateSelectQuery(from, toDatabase, sourceTable, destTable);
						// With an identity column, resuming skips rows through the query's Offset.
						// Without one, the read loop below reads and discards the first skipRows
						// rows.
						if (skipRows > 0 && identityField != null)
						{
							sourceQuery.Offset = skipRows;
						}
						// Bulk copy applies only to SQL Server destinations, needs the UseBulkCopy
						// option and requires CompareColumns to have found matching column
						// positions.
						if (toDatabase.DatabaseServer == DatabaseServerType.SqlServer &&
							Options.HasFlag(DatabaseConverterOptions.UseBulkCopy) && !disableBulkCopy)
						{
							SqlBulkCopy(from, toDatabase, sourceQuery, destTable, totalRows);
							ResetTableSequences(identityField);
							return;
						}
						// The INSERT command is built once per table. Only its parameter values
						// and sizes change from row to row.
						using (DbCommand insertCommand = CreateInsertCommand(from, toDatabase, destTable, sourceTable))
						{
							long recordsToCopyUntilSkip = 0L;
							int recordsCopied = 0;
							string copied = "0";
							// A single row insert that takes longer than three seconds forces an
							// early commit, in addition to the regular commit every 10,000 rows.
							TimeSpan maxCommitElapsed = TimeSpan.FromSeconds(3);
							bool needRestoreIdentity = false;
							string escapedTableName = toDatabase.Naming.GetTableName(destTable.Name);
							try
							{
								toDatabase.CommandTimeout = 36000;
								using (DatabaseSession session = toDatabase.CreateSession())
								{
									// IDENTITY_INSERT is turned on only when an identity column
									// has no sequence of its own and the table has none either.
									// Explicit identity values from the source can then be
									// inserted, and the setting is turned off again before the
									// final commit.
									if (toDatabase.DatabaseServer == DatabaseServerType.SqlServer && destTable.Fields.Exists(f =>
											f.Identity && string.IsNullOrEmpty(f.SequenceName) &&
											string.IsNullOrEmpty(destTable.SequenceName)))
									{
										new RawQuery(toDatabase, $"SET IDENTITY_INSERT {escapedTableName} ON", true)
											.TryExecuteNonQuery(false, true, IsolationLevel.Unspecified);
										needRestoreIdentity = true;
									}
									using (DbDataReader reader = from.ExecuteReader(sourceQuery.ToString(), -1, ""))
									{
										DateTime reportElapseStart = DateTime.Now;
										while (reader.Read())
										{
											DateTime singleRecordCopyStart = DateTime.Now;
											// Rows before the resume point are read and discarded.
											// With skipRows 25,000, rows 1 to 25,000 are dropped
											// and a progress message is logged at 10,000 and
											// 20,000. recordsCopied also counts these rows, so
											// later "written" totals include them.
											if (skipRows > 0 && identityField == null && recordsToCopyUntilSkip < skipRows)
											{
												recordsCopied++;
												copied = recordsCopied == 0
													? recordsCopied.ToString()
													: recordsCopied.ToString(Consts.ConsoleOutputSeparatorFormat, System.Globalization.CultureInfo.CurrentCulture);
												if ((++recordsToCopyUntilSkip % 10_000) == 0)
												{
													TimeSpan currentTime = DateTime.Now - reportElapseStart;
													string message =
														$@"'{destTable.Name}': {recordsToCopyUntilSkip} из {totalRows} строк пропущено ({currentTime.GetTimeSpanString(false)})";
													LocalProgress?.Invoke(new ProgressChangedInfo(message, skipRows, totalRows));
													ToolkitLogger.NLog.Info(message);
													reportElapseStart = DateTime.Now;
												}
												continue;
											}
											// When cancellation is requested, the rows inserted so
											// far are committed and the identity or sequence is
											// reset before returning.
											if (Token.IsCancellationRequested)
											{
												session.Commit();
												ResetTableSequences(identityField);
												return;
											}
											// A row that fails to convert or insert is logged and
											// skipped, and the loop continues with the next row.
											// The counter below still advances for it.
											try
											{
												FillInsertCommandFrom(reader, insertCommand, sourceTable, destTable, from, toDatabase);
												insertCommand.ExecuteNonQuery();
											}
											catch (Exception e)
											{
												string message = $"CopyTable: Ошибка копирования строки {copied} таблицы '{from.DatabaseName}'.\'{destTable.Name}' в " +
																 $"'{toDatabase}'.\'{destTable.Name}', строк обработано: {copied} из {strTotalRows}";
												ToolkitLogger.NLog.Error(e, message);
											}
											TimeSpan elapsed = DateTime.Now - singleRecordCopyStart;
											// Commits and opens a new transaction every 10,000
											// counted rows or after a slow row. For example, rows
											// 10,000, 20,000 and so on each trigger a commit and a
											// progress report.
											if (((++recordsCopied) % 10_000) == 0 || elapsed > maxCommitElapsed)
											{
												session.CommitAndOpen();
												copied = recordsCopied == 0
													? recordsCopied.ToString()
													: recordsCopied.ToString(Consts.ConsoleOutputSeparatorFormat, System.Globalization.CultureInfo.CurrentCulture);
												TimeSpan currentTime = DateTime.Now - reportElapseStart;
												string message =
													$"'{destTable.Name}'> записано строк: {copied} из {strTotalRows} ({currentTime.GetTimeSpanString(false)})";
												LocalProgress?.Invoke(
													new ProgressChangedInfo(message,
														recordsCopied, totalRows));
												ToolkitLogger.NLog.Info(message);
												reportElapseStart = DateTime.Now;
											}
										}
										reader.Close();
									}
									if (needRestoreIdentity)
									{
										new RawQuery(toDatabase, $"SET IDENTITY_INSERT {escapedTableName} OFF", true)
											.TryExecuteNonQuery(false, true, IsolationLevel.Unspecified);
									}
									session.Commit();
								}
							}
							catch (Exception e)
							{
								string message = $"CopyTable: Копирование таблицы '{from.DatabaseName}'.\'{destTable.Name}' в " +
												 $"'{toDatabase}'.\'{destTable.Name}', строк обработано: {copied} из {strTotalRows}";
								ToolkitLogger.NLog.Error(e, message);
								throw;
							}
						}
					}
					ResetTableSequences(identityField);
					TimeSpan copyTime = DateTime.Now - startTime;
					string complateMessage =
						$"Таблица '{destTable.Name}' скопирована (строк: {strTotalRows}, время: {copyTime.GetTimeSpanString(false)})";
					LocalProgress?.Invoke(new ProgressChangedInfo(complateMessage,
						totalRows, totalRows));
				}
			}

			// Takes effect only for SQL Server destinations. Without sequence support the table's
			// identity is reset from its identity column, if there is one. With sequence support
			// the table's sequence is reset when the server can reset sequences. Errors are logged
			// and rethrown.
			void ResetTableSequences(FieldInfo identityField)
			{
				try
				{
					if (toDatabase.DatabaseServer != DatabaseServerType.SqlServer)
					{
						return;
					}
					using (DatabaseSession session = toDatabase.CreateSession(Guid.NewGuid().ToString(), true, _isolationLevelForCopyTableOperations))
					{
						toDatabase.Features.ReloadDatabaseVariables(toDatabase.DatabaseName);
						if (!toDatabase.Features.IsSupported_Sequences)
						{
							if (identityField != null && toDatabase.DatabaseServer == DatabaseServerType.SqlServer)
							{
								IdentityManager.ResetIdentity(toDatabase, destTable.Name, identityField.Name);
							}
							return;
						}
						if (toDatabase.Features.IsSupported_SequencesReset)
						{
							SequencesManager.ResetTableSequence(toDatabase, destTable.Name, false);
						}
						session.Commit();
					}
				}
				catch (Exception error)
				{
					ToolkitLogger.NLog.Error(error, $"{nameof(CopyTable)}: ResetTableSequence for '{toDatabase}'.'{destTable.Name}'");
					throw;
				}
			}

			// Requires the same number of columns and a destination column for every source column
			// name; otherwise it throws InvalidProgramException. Different positions only turn off
			// bulk copy and different types only log a warning. Types are then checked for
			// compatibility: incompatible types throw and partially compatible ones log a warning.
			void CompareColumns(TableInfo source, TableInfo dest)
			{
				if (source.Fields.Count != dest.Fields.Count)
				{
					ToolkitLogger.NLog.Error($"{nameof(CopyTable)}: Tables columns count mismatch: source '{source.Fields.Count}' vs dest '{dest.Fields.Count}'");
					throw new InvalidProgramException();
				}
				for (int i = 0; i < source.Fields.Count; i++)
				{
					FieldInfo sourceField = source.Fields[i];
					FieldInfo destField = dest.FindField(sourceField.Name);
					if (destField == null)
					{
						ToolkitLogger.NLog.Error($"{nameof(CopyTable)}: Destination table column not found: source column '{sourceField.Name}'");
						throw new InvalidProgramException();
					}
					int d = dest.Fields.IndexOf(destField);
					if (i != d && Options.HasFlag(DatabaseConverterOptions.UseBulkCopy))
					{
						ToolkitLogger.NLog.Warn($"{nameof(CopyTable)}: Field orders are not equal: source column index is '{i}' but dest column index is '{d}'");
						disableBulkCopy = true;
					}
					if (sourceField.Type != destField.Type)
					{
						ToolkitLogger.NLog.Warn($"{nameof(CopyTable)}: Field types are not equal: source column is '{sourceField.Type.EnumToString()}' but dest column is of type '{destField.Type.EnumToString()}'");
					}
					TypesCompatibility compatibility = ParameterTypeInfo.GetTypesCompatibility(sourceField.Type, destField.Type);
					if (compatibility == TypesCompatibility.Compatible)
					{
						continue;
					}
					if (compatibility == TypesCompatibility.Incompatible)
					{
						ToolkitLogger.NLog.Error($"{nameof(CopyTable)}: Field types incomaptible: source column is '{sourceField.Type.EnumToString()}' but dest column is of type '{destField.Type.EnumToString()}'");
						throw new InvalidProgramException();
					}
					ToolkitLogger.NLog.Warn($"{nameof(CopyTable)}: Field types are partial compatible: source column is '{sourceField.Type.EnumToString()}' but dest column is of type '{destField.Type.EnumToString()}'");
				}
			}
		}

		/// <summary>
		/// Works by position: reader column i, insert parameter i and destTable.Fields[i] all refer
		/// to the same column. CreateSelectQuery selects the columns in destination order, and
		/// CreateInsertCommand creates the parameters in the same order. Each branch converts the
		/// source value for the destination type and server.
		/// </summary>
		private static void FillInsertCommandFrom(DbDataReader reader, DbCommand insertCommand, TableInfo sourceTable, TableInfo destTable, DatabaseGateway sourceDatabase, DatabaseGateway toDatabase)
		{
			bool isFromOracle = sourceDatabase.DatabaseServer == DatabaseServerType.Oracle;
			bool isToSS = toDatabase.DatabaseServer == DatabaseServerType.SqlServer;
			bool isToOracle = toDatabase.DatabaseServer == DatabaseServerType.Oracle;
			bool isToPostgreSql = toDatabase.DatabaseServer == DatabaseServerType.PostgreSql;
			bool isSameDatabaseServer = sourceDatabase.DatabaseServer == toDatabase.DatabaseServer;
			for (int i = 0; i < insertCommand.Parameters.Count; i++)
			{
				DbParameter insertParameter = insertCommand.Parameters[i];
				bool isDBNull = reader.IsDBNull(i);
				FieldInfo insertField = destTable.Fields[i];
				// A null or empty string is written as an empty string. For a non-nullable Oracle
				// column it becomes the ValuesManager's basic empty value, because Oracle treats
				// an empty string as NULL. PostgreSQL text cannot hold NUL characters, so they are
				// removed. Size always matches the final length.
				if (insertField.Type.IsString())
				{
					object originalNotNullValue = reader.GetCastNotNullTerminatedString(i, insertField.Nullable);
					string stringValue = string.Empty;
					if (originalNotNullValue != null && originalNotNullValue != DBNull.Value)
					{
						stringValue = originalNotNullValue.ToString();
					}
					if (string.IsNullOrEmpty(stringValue))
					{
						if (isToOracle && !insertField.Nullable)
						{
							stringValue = toDatabase.ValuesManager.BasicEmptyStringValue;
						}
					}
					else if (isToPostgreSql && stringValue.Contains('\0'))
					{
						stringValue = stringValue.Replace("\0", string.Empty);
					}
					insertParameter.Value = stringValue;
					insertParameter.Size = stringValue.Length;
				}
				else if (insertField.Type == ParameterTypeId.UniqueIdentifier && isFromOracle && !isSameDatabaseServer)
				{
					object originalCiValue = reader.GetCastNotNullTerminatedString(i, insertField.Nullable);
					Guid notNullValue = ValuesHelper.GetGuidValue(originalCiValue, Guid.Empty);
					if (originalCiValue == DBNull.Value || originalCiValue == null)
					{
						insertParameter.Value = insertField.Nullable ? DBNull.Value : (object)Guid.Empty;
					}
					else
					{
						insertParameter.Value = notNullValue;
					}
				}
				else if (insertField.Type == ParameterTypeId.Boolean && isFromOracle && !isSameDatabaseServer)
				{
					object originalLValue = reader.GetCastNotNullTerminatedString(i, insertField.Nullable);
					bool notNullValue = ValuesHelper.GetBooleanValue(originalLValue, false);
					if (originalLValue == DBNull.Value || originalLValue == null)
					{
						insertParameter.Value = insertField.Nullable ? DBNull.Value : (object)false;
					}
					else
					{
						insertParameter.Value = notNullValue;
					}
				}
				else
				{
					object insertValue = null;
					// Oracle numbers arrive as decimal and are converted to the destination
					// field's numeric type. Any type not listed falls back to Single. If a
					// conversion throws InvalidCastException, the raw value is read with GetDouble
					// instead, and then with GetDecimal if that throws too.
					if (reader.GetFieldType(i) == typeof(decimal) && isFromOracle)
					{
						bool invalidCastExceptionThrown = false;
						try
						{
							if (isDBNull)
							{
								insertValue = DBNull.Value;
							}
							else
							{
								insertValue = reader.GetCastNullableStringAsNull(i);
								if (insertValue != null)
								{
									switch (insertField.Type)
									{
										case ParameterTypeId.Int:
											insertValue = ValuesHelper.GetInt32Value(insertValue, 0);
											break;
										case ParameterTypeId.BigInt:
											insertValue = ValuesHelper.GetInt64Value(insertValue, 0);
											break;
										case ParameterTypeId.Number:
											insertValue = ValuesHelper.GetDecimalValue(insertValue, 0m);
											break;
										case ParameterTypeId.Double:
										case ParameterTypeId.Float:
											insertValue = ValuesHelper.GetDoubleValue(insertValue, 0d);
											break;
										case ParameterTypeId.Decimal:
											insertValue = ValuesHelper.GetDecimalValue(insertValue, 0m);
											break;
										default:
											insertValue = ValuesHelper.GetSingleValue(insertValue, 0f);
											break;
									}
								}
							}
						}
						catch (InvalidCastException)
						{
							invalidCastExceptionThrown = true;
						}
						if (invalidCastExceptionThrown)
						{
							try
							{
								insertValue = reader.GetDouble(i);
							}
							catch (InvalidCastException)
							{
								insertValue = reader.GetDecimal(i);
							}
						}
					}
					else
					{
						// typeNotNull marks that one of the date, time or decimal branches
						// produced the value. Otherwise the generic GetValue path below is used,
						// and DBNull values also go through it.
						bool typeNotNull = false;
						Type fieldType = reader.GetFieldType(i);
						if (!isDBNull)
						{
							// SQL Server, Oracle and PostgreSQL support different ranges of date, time and timestamp values
							if (fieldType.Equals(typeof(DateTimeOffset)))
							{
								if (isToPostgreSql && insertField.Type == ParameterTypeId.DateTimeWithOffset)
								{
									insertValue = ((DateTimeOffset)reader.GetValue(i)).UtcDateTime;
								}
								else
								{
									insertValue = ((DateTimeOffset)reader.GetValue(i)).DateTime;
								}
								typeNotNull = true;
							}
							else if (fieldType.Equals(typeof(DateTime)))
							{
								// An Oracle timestamp going into a with-offset column is read
								// together with its time zone through GetDateTimeWithTz.
								if (isFromOracle && insertField.Type == ParameterTypeId.DateTimeWithOffset)
								{
									insertValue = reader.GetDateTimeWithTz(i, DatabaseServerType.Oracle);
								}
								else
								{
									insertValue = reader.GetDateTime(i);
									// SQL Server's datetime type has a narrower range than .NET
									// DateTime, so out-of-range values are clamped to the
									// SqlDateTime minimum or maximum.
									if (isToSS)
									{
										DateTime parsedValue = (DateTime)insertValue;
										if (parsedValue < SqlDateTime.MinValue.Value)
										{
											insertValue = SqlDateTime.MinValue.Value;
										}
										if (parsedValue > SqlDateTime.MaxValue.Value)
										{
											insertValue = SqlDateTime.MaxValue.Value;
										}
									}
								}
								typeNotNull = true;
							}
							// SQL Server returns decimal values for money and smallmoney type columns
							else if (fieldType.Equals(typeof(decimal)))
							{
								decimal parsedValue = reader.GetDecimal(i);
								// For non-Oracle destinations, decimals are converted to Int32,
								// Int64, Single or Double to match the destination field, and kept
								// as decimal for Decimal and Money fields. An Oracle destination
								// always receives the decimal unchanged.
								if (!isToOracle)
								{
									if (insertField.Type == ParameterTypeId.Int)
									{
										insertValue = ValuesHelper.GetInt32Value(parsedValue, 0);
									}
									else if (insertField.Type == ParameterTypeId.BigInt)
									{
										insertValue = ValuesHelper.GetInt64Value(parsedValue, 0);
									}
									else if (insertField.Type == ParameterTypeId.Real)
									{
										insertValue = ValuesHelper.GetSingleValue(parsedValue, 0f);
									}
									else if (insertField.Type == ParameterTypeId.Double)
									{
										insertValue = ValuesHelper.GetDoubleValue(parsedValue, 0d);
									}
									else
									{
										ParameterTypeId type = insertField.Type;
										if (type == ParameterTypeId.Decimal || type == ParameterTypeId.Money)
										{
											insertValue = parsedValue;
										}
									}
								}
								else
								{
									insertValue = parsedValue;
								}
								typeNotNull = true;
							}
						}
						// For binary destination fields, a null value or a zero-length array
						// becomes an empty byte array. A string is read as hex, with an optional
						// 0x prefix, so "0x0A0B" becomes the two bytes 0A and 0B. The parameter
						// size is set to the byte count.
						if (!typeNotNull)
						{
							insertValue = reader.GetValue(i);
							string strVal = insertValue is string && insertValue != DBNull.Value ? insertValue.ToString() : null;
							byte[] bytesVal = insertValue as byte[];
							bool isBinary = insertField.Type.IsBinary();
							// True only when the value is not a non-empty string and is a
							// zero-length byte array.
							bool isValueZero = string.IsNullOrEmpty(strVal) && (bytesVal != null ? bytesVal.Length == 0 : false);
							// The non-short-circuit | binds tighter than &&, so this reads:
							// isBinary and not DBNull and (value is null or isValueZero).
							if (isBinary && insertValue != DBNull.Value && insertValue == null | isValueZero)
							{
								insertValue = Array.Empty<byte>();
							}
							else if (isBinary && !isValueZero && strVal != null)
							{
								if (strVal.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
								{
									strVal = strVal.Substring(2);
								}
								insertValue = StringsHexHelper.HEX2Bytes(strVal);
							}
							byte[] binVal = insertValue as byte[];
							if (binVal != null)
							{
								insertParameter.Size = binVal.Length;
							}
						}
					}
					insertParameter.Value = insertValue;
				}
			}
		}
		/// <summary>
		/// Generates a sequence name from the destination's schema, server type and version, the
		/// table name and the prefix. The sequence starts one past the column's current maximum in
		/// the source, and a result of -1 counts as 0. A maximum of 41 gives a start of 42, and -1
		/// gives 1. A BigInt column gets a bigint sequence.
		/// </summary>
		private static void AddCreateSequenceForFieldQueryToBatch(DatabaseGateway fromDatabase, DatabaseGateway toDatabase, FieldInfo field, string tableName, string tableNameOnly, Batch batch, out string sequenceName, string prefix = "SQ_")
		{
			DatabaseNaming fromNaming = fromDatabase.Naming;
			sequenceName = toDatabase.Naming.GetTableNameOnly(
					DbSystemObjectsNameFactory.GenerateSequenceName(toDatabase.Schema, toDatabase.DatabaseServer, toDatabase.ServerVersion, tableNameOnly, prefix)
				);
			SelectQueryBuilder query = SelectQueryBuilder.Create(fromNaming.GetTableName(tableName), fromDatabase.Clone())
				.AddValueField(fromDatabase.SystemFunctions.Max(fromNaming.GetFieldName(tableNameOnly, field.Name)));
			int res = query.ExecuteInt();
			batch.AddQuery(CreateSequenceQuery(toDatabase, sequenceName, 1L, (res == -1 ? 0 : res) + 1, field.Type == ParameterTypeId.BigInt));
		}
		/// <summary>
		/// Builds a CREATE SEQUENCE query with minimum minValue, increment 1 and the given start
		/// value. isBigint selects the sequence's numeric type.
		/// </summary>
		private static CreateSequenceQueryBuilder CreateSequenceQuery(DatabaseGateway database, string sequenceName, long minValue, long startValue, bool isBigint)
		{
			CreateSequenceQueryBuilder query = CreateSequenceQueryBuilder.Create(database, database.Naming.GetTableName(sequenceName), isBigint, true);
			query.MinValue = minValue;
			query.MaxValue = 0;
			query.Increment = 1;
			query.StartValue = startValue;
			return query;
		}

		/// <summary>
		/// Drops any existing table with the same unqualified name and creates the structure only,
		/// without rows, indexes or keys. On Oracle the drop runs immediately; on other servers it
		/// is the first query of the batch. Errors are logged and rethrown.
		/// </summary>
		private void CreateEmptyTable(DatabaseGateway toDatabase, TableInfo sourceTable)
		{
			try
			{
				DatabaseNaming fromNaming = Database.Naming;
				DatabaseNaming toNaming = toDatabase.Naming;
				var toDbType = toDatabase.DatabaseServer;
				using (var session = toDatabase.CreateSession(Guid.NewGuid().ToString(), true, _isolationLevelForCopyTableOperations))
				{
					Batch commonBatch = new Batch(toDatabase);
					string sourceTableName = sourceTable.Name;
					string sourceTableNameOnly = fromNaming.GetTableNameOnly(sourceTableName);
					if (TableExistCache.Instance.CheckTableExists(toDatabase, sourceTableNameOnly))
					{
						var oraDropTableQuery = new DropTableQueryBuilder(toNaming.GetTableName(sourceTableNameOnly), toDatabase);
						if (toDbType == DatabaseServerType.Oracle)
						{
							oraDropTableQuery.ExecuteOracle(ExecuteType.NonQuery);
						}
						else
						{
							commonBatch.AddQuery(oraDropTableQuery);
						}
					}
					commonBatch.AddBatch(sourceTable.BuildCreateTableStructureOnlyBatch(toDatabase));
					commonBatch.Execute();
					session.Commit();
				}
			}
			catch (Exception error)
			{
				ToolkitLogger.NLog.Error(error, $"CopyTable: Create '{toDatabase.DatabaseName}'.'{sourceTable.Name}'");
				throw;
			}
		}

		/// <summary>
		/// Streams the source reader straight into SQL Server. It keeps identity values and NULLs,
		/// uses SqlBulkCopy's internal transactions, allows up to 24 hours and reports progress
		/// every 50,000 rows. Columns are matched by ordinal position, which is why CompareColumns
		/// turns this path off when positions differ.
		/// </summary>
		private void SqlBulkCopy(DatabaseGateway sourceDatabase, DatabaseGateway toDatabase, SelectQueryBuilder selectQuery, TableInfo sourceTable, long totalRows)
		{
			try
			{
				using (DatabaseSession session = toDatabase.CreateSession())
				{
					using (DbDataReader reader = sourceDatabase.ExecuteReader(selectQuery.ToString(), -1, string.Empty))
					{
						using (SqlBulkCopy bulkCopy = new SqlBulkCopy((SqlConnection)toDatabase.Connection, SqlBulkCopyOptions.KeepIdentity | SqlBulkCopyOptions.KeepNulls | SqlBulkCopyOptions.UseInternalTransaction, null)
						{
							BulkCopyTimeout = 60 * 60 * 24,
							DestinationTableName = sourceTable.Name,
							EnableStreaming = true,
							NotifyAfter = 50_000,
						})
						{
							bulkCopy.SqlRowsCopied += (sender, e) =>
							{
								LocalProgress?.Invoke(new ProgressChangedInfo(sourceTable.Name, e.RowsCopied, totalRows));
							};
							bulkCopy.WriteToServer(reader);
							bulkCopy.Close();
						}
					}
					session.Commit();
				}
			}
			catch (Exception error)
			{
				ToolkitLogger.NLog.Error(error, $"{"CopyTable"}: SqlBulkCopy '{sourceDatabase.DatabaseName}'.'{sourceTable.Name}' > '{toDatabase}'.'{sourceTable.Name}'");
				throw;
			}
		}

		/// <summary>
		/// Reads the table's structure through clones and builds one batch of CREATE SEQUENCE
		/// queries in the destination. A SQL Server identity column without a sequence gets an SQ_
		/// sequence based on its current maximum. A source that supports sequences has each of its
		/// table sequences recreated, starting at their MinValue. Otherwise a Reference parameter
		/// group gets an SQI_ sequence on its Id field. Errors are logged and rethrown.
		/// </summary>
		private void CreateSequences(DatabaseGateway database, string tableName)
		{
			try
			{
				TableInfo tableInfo;
				Batch createSequenceBatch;
				using (DatabaseGateway destDatabase = database.Clone())
				using (DatabaseGateway sourceDatabase = Database.Clone())
				{
					tableInfo = GetTableInfo(sourceDatabase, destDatabase, tableName, false, PreserveSourceDatabaseTablesStructure);
					if (tableInfo == null)
					{
						return;
					}
					using (DatabaseSession session = destDatabase.CreateSession(Guid.NewGuid().ToString(), true, _isolationLevelForCopyTableOperations))
					{
						createSequenceBatch = new Batch(destDatabase);
						string tableNameOnly = sourceDatabase.Naming.GetTableNameOnly(tableName);
						FieldInfo identityField = tableInfo.Fields.Where(x => x.Identity).FirstOrDefault();
						if (sourceDatabase.DatabaseServer == DatabaseServerType.SqlServer && identityField != null && tableInfo.SequenceName == null)
						{
							AddCreateSequenceForFieldQueryToBatch(sourceDatabase, destDatabase, identityField, tableName, tableNameOnly, createSequenceBatch, out string sequenceName);
							tableInfo.SequenceName = sequenceName;
						}
						if (sourceDatabase.Features.IsSupported_Sequences)
						{
							SequencesInfoReader.GetTableSequences(sourceDatabase, tableName).GetSequencesAsArray().ForEach(x =>
							{
								string sequenceNameOnly = sourceDatabase.Naming.GetTableNameOnly(x.Name);
								// When the source sequence matches the table's sequence name
								// without parentheses, ignoring case, the table's spelling is used
								// for the new sequence.
								string cleanSequenceName = tableInfo.SequenceName.RemoveParentheses();
								if (string.Equals(sequenceNameOnly, cleanSequenceName, StringComparison.OrdinalIgnoreCase))
								{
									sequenceNameOnly = cleanSequenceName;
								}
								// The sequence is created as bigint whenever the table has a
								// BigInt identity column.
								bool isSequenceForIdentityWithShouldBeBigintTypeDueToReferenceColumn = tableInfo.Fields.Any(f => f.Identity && f.Type == ParameterTypeId.BigInt);
								createSequenceBatch.AddQuery(CreateSequenceQuery(destDatabase, sequenceNameOnly, x.MinValue, x.MinValue, isSequenceForIdentityWithShouldBeBigintTypeDueToReferenceColumn));
							});
						}
						else
						{
							ParameterGroup paramGroup = (new ParameterGroupsGateway(sourceDatabase.Clone())).FindParameterGroup(tableName);
							if (paramGroup?.GroupType == ParameterGroupType.Reference)
							{
								FieldInfo identityField1 = tableInfo.Fields.Where(x => string.Equals(x.Name, SystemFields.Id.EnumToString(), StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
								AddCreateSequenceForFieldQueryToBatch(sourceDatabase, destDatabase, identityField1, tableName, tableNameOnly, createSequenceBatch, out string sequenceName, "SQI_");
								identityField1.SequenceName = sequenceName;
							}
						}
						createSequenceBatch.Execute();
						session.Commit();
					}
				}
			}
			catch (Exception error)
			{
				ToolkitLogger.NLog.Error(error, $"{"CopyTable"}: CreateSequences '{database.DatabaseName}'.'{tableName}'");
				throw;
			}
		}

		/// <summary>
		/// Builds one table's indexes. On PostgreSQL, where index names are unique within a schema,
		/// an index whose name the destination already records for this table gets a normalised
		/// generated name. Indexes whose key or include columns are missing in the destination are
		/// dropped from the batch. A failure while executing the batch is reported and logged, not
		/// thrown. The finally block puts the original list back on the TableInfo; renamed index
		/// objects keep their new names because they are the same objects.
		/// </summary>
		private void CreateTableIndexes(DatabaseGateway toDatabase, TableInfo sourceTable)
		{
			List<IndexInfo> sourceTableIndexes = sourceTable.Indexes;
			try
			{
				if (sourceTable?.Indexes == null)
				{
					return;
				}
				if (sourceTable.Indexes.Count == 0)
				{
					return;
				}
				string tableName = sourceTable.Name;
				bool isToPostgreSql = toDatabase.DatabaseServer == DatabaseServerType.PostgreSql;
				using (DatabaseSession session = toDatabase.CreateSession())
				{
					ToolkitLogger.NLog.Info("Создание индексов для таблицы '" + tableName + "':");
					sourceTable.Indexes.ForEach(index =>
					{
						ToolkitLogger.NLog.Info(" + {indexName} (unique: {indexIsUnique}, clustered: {indexIsClustered})", index.Name, index.Unique.AsReadable(), index.Clustered.AsReadable());
						if (isToPostgreSql)
						{
							string indexTableName = DatabaseObjectExistQueries.GetIndexTable(toDatabase, index.Name);
							if (string.Equals(tableName, indexTableName))
								index.Name = DbSystemObjectsNameFactory.GenerateIndexName(toDatabase, sourceTable, index, normalizeName: true);
						}
					});
					sourceTable.Indexes = sourceTable.Indexes                                   // filter only existing columns
						.FindAll(index =>
					   {
						   bool isIndexForNormalizedColumn;
						   if (ColumnsChecksHelper.HasNonexistentColumnsForIndexing(toDatabase, tableName, index, false, out isIndexForNormalizedColumn))
						   {
							   if (!isIndexForNormalizedColumn)
							   {
								   ToolkitLogger.NLog.Info(" - {indexName} (unique: {indexIsUnique}, clustered: {indexIsClustered}) - не найдена колонка, индекс игнорируется", index.Name, index.Unique.AsReadable(), index.Clustered.AsReadable());
							   }
							   return false;
						   }
						   bool shouldIgnoreInclude = ColumnsChecksHelper.HasNonexistentColumnsForIndexing(toDatabase, tableName, index, true, out isIndexForNormalizedColumn);
						   if (shouldIgnoreInclude)
							   ToolkitLogger.NLog.Info(" - {indexName} (unique: {indexIsUnique}, clustered: {indexIsClustered}) - не найдена include-колонка, индекс игнорируется", index.Name, index.Unique.AsReadable(), index.Clustered.AsReadable());
						   return !shouldIgnoreInclude;
					   });
					Batch createTableBatch = sourceTable.BuildCreateTableIndexesBatch(toDatabase);
					using (new FixValue<int>(toDatabase, "CommandTimeout", Timeouts.LongOperationTimeout))
					{
						try
						{
							createTableBatch.Execute();
						}
						catch (Exception error2)
						{
							LocalProgress?.Invoke(new ProgressChangedInfo("Ошибка создания индекса: '" + error2.Message + "'"));
							ToolkitLogger.NLog.Error(error2, "Ошибка создания индекса");
						}
					}
					session.Commit();
				}
			}
			catch (Exception error)
			{
				ToolkitLogger.NLog.Error(error, $"{"CopyTable"}: Create indexes for '{toDatabase}'.'{sourceTable.Name}'");
				throw;
			}
			finally
			{
				sourceTable.Indexes = sourceTableIndexes;
			}
		}

		/// <summary>
		/// Keeps the column names of the last table read in static fields, keyed by the lowercased
		/// table name. Consecutive checks for the same table reuse that list, and a check for a
		/// different table reads the metadata again.
		/// </summary>
		private static class ColumnsChecksHelper
		{
			private static string _currentTableName = string.Empty;
			private static IEnumerable<string> _actualTableInfo = null;

			/// <summary>
			/// Position of the column name within each row of the table metadata.
			/// </summary>
			const int _columnNameIndex = 2;

			/// <returns> True if index contains non-existent columns. </returns>
			public static bool HasNonexistentColumnsForIndexing(DatabaseGateway databaseGateway, string tableName, IndexInfo index, bool checkIncluded, out bool isIndexForNormalizedColumn)
			{
				string indexName = index.Name;
				isIndexForNormalizedColumn = false;
				if (!_currentTableName.Equals(tableName.ToLower()))
				{
					using (var session = databaseGateway.CreateSession())
					{
						using (var tableInfo = DatabaseTablesToolkit.ReadTableMetadata(databaseGateway, tableName))
						{
							_actualTableInfo = tableInfo.Select().Select(x => x[_columnNameIndex].GetStringValue(null) ?? string.Empty);
							_currentTableName = tableName.ToLower();
						}
					}
				}
				IEnumerable<string> indexColumns;
				if (!checkIncluded)
				{
					// The key columns are checked when checkIncluded is false and the included
					// columns when it is true. An index with no included columns passes the
					// included check.
					indexColumns = index.Fields.Select(x => x.FieldName.ToLower());
				}
				else if (index.IncludedFields != null)
				{
					indexColumns = index.IncludedFields.Select(x => x.FieldName.ToLower());
				}
				else
				{
					return false;
				}
				// Counts the index columns that do not exist in the destination, comparing names
				// without regard to case.
				int nonexistentInfo =
					indexColumns
					.Where(
						x => !_actualTableInfo
							.Where(y => string.Equals(y, x, StringComparison.OrdinalIgnoreCase))
							.Select(y => 1).Any()
					).Count();
				// Set only for a single-key index with no included columns whose one column is
				// missing, when some existing column name appears in the index name. For example,
				// an index named IX_Title on a missing column TitleNorm while Title exists. The
				// caller then drops the index without logging it.
				isIndexForNormalizedColumn = !checkIncluded && index.Fields.Count == 1 && (index.IncludedFields?.Count ?? 0) == 0 && nonexistentInfo == 1 &&
					_actualTableInfo.Where(x => indexName.IndexOf(x, StringComparison.OrdinalIgnoreCase) != -1).Select(x => 1).Any();
				return nonexistentInfo > 0;
			}
		}

		/// <summary>
		/// Builds a setup configuration for the destination, loads details from the source and
		/// appends the any-version and system-object update actions. The sequences cache is cleared
		/// before the actions run, and everything executes in one destination session. Errors are
		/// logged and rethrown.
		/// </summary>
		internal override void UpdateSystemObjects(DatabaseGateway toDatabase)
		{
			try
			{
				using (var session = toDatabase.CreateSession())
				{
					SetupConfiguration configuration = ConvertersFactory.CreateConfiguration(toDatabase);
					ConvertersFactory.LoadDatabaseDetails(Database, configuration);
					var systemObjectsAction = new SetupActionGroup(Strings.Texts.CreatingSystemObjects)
					{
						Token = Token,
						Database = toDatabase.Clone()
					};
					ActionsUpdateDatabaseFactoryAnyVersion.AppendActions(configuration, systemObjectsAction);
					ActionsUpdateDatabaseFactorySystemObjects.AppendActions(configuration, systemObjectsAction);
					SequencesCache.Clear();
					ExecuteActions(systemObjectsAction, toDatabase);
					session.Commit();
				}
			}
			catch (Exception err)
			{
				ToolkitLogger.NLog.Error(err);
				throw;
			}
		}

		/// <summary>
		/// Does nothing when the destination cannot reset sequences. Oracle uses its own reset
		/// routine. Other servers clear the sequences cache, read every sequence name in a session
		/// and reset those.
		/// </summary>
		internal override void ResetSequences(DatabaseGateway toDatabase)
		{
			if (!toDatabase.Features.IsSupported_SequencesReset)
			{
				return;
			}
			try
			{
				if (toDatabase.DatabaseServer == DatabaseServerType.Oracle)
				{
					ResetOracleSequencesAction.ResetSequences(toDatabase);
					return;
				}
				SequencesCache.Clear();
				List<string> sequenceNames;
				using (toDatabase.CreateSession())
					sequenceNames = SequencesInfoReader.GetAllSequenceNames(toDatabase);
				ResetSequencesAction.ResetSequences(toDatabase, sequenceNames);
			}
			catch (Exception err)
			{
				ToolkitLogger.NLog.Error(err);
				throw;
			}
		}

		/// <summary>
		/// Keeps only tables that exist in the destination and creates their indexes one table at a
		/// time, reporting progress as position out of that filtered count.
		/// </summary>
		internal override void CreateIndexes(DatabaseGateway toDatabase, List<TableInfo> tables)
		{
			List<TableInfo> exTables;
			using (var session = toDatabase.CreateSession())
			{
				exTables = tables.Where(x => x.Exist(session)).ToList();
			}
			for (int index = 0; index < exTables.Count; index++)
			{
				TableInfo table = exTables[index];
				LocalProgress?.Invoke(new ProgressChangedInfo("Создание индексов таблицы " + table.Name, index + 1, exTables.Count));
				CreateTableIndexes(toDatabase, table);
				if (Token.IsCancellationRequested || (table.Indexes?.Count ?? 0) == 0)
				{
					break;
				}
			}
		}

		/// <summary>
		/// For each table, drops the existing foreign keys in one batch, commits, creates the keys
		/// from the table's structure and commits again. A failure in these steps is reported and
		/// logged, not thrown. On PostgreSQL each constraint is then validated with ALTER TABLE …
		/// VALIDATE CONSTRAINT, ignoring errors. Exceptions outside those handlers are logged and
		/// rethrown.
		/// </summary>
		internal override void CreateForeignKeys(DatabaseGateway toDatabase, List<TableInfo> tables)
		{
			int createdObjectsForeignKeys = 0;
			foreach (TableInfo tableInfo in tables)
			{
				if (Token.IsCancellationRequested || tableInfo.ForeignKeys == null)
				{
					break;
				}
				if (tableInfo.ForeignKeys.Count == 0)
				{
					return;
				}
				try
				{
					using (var session = toDatabase.CreateSession())
					{
						Batch createTableBatch;
						createTableBatch = new Batch(toDatabase);
						tableInfo.ForeignKeys.ForEach(key =>
						{
							var dropQuery = new DropForeignKeyQueryBuilder(toDatabase.Naming.GetTableName(tableInfo.Name), toDatabase.Naming.GetConstraintName(key.Name), toDatabase);
							createTableBatch.AddQuery(dropQuery);
						});
						try
						{
							createTableBatch.Execute();
							session.CommitAndOpen();
							tableInfo.BuildCreateTableForeignKeysBatch(toDatabase).Execute();
							session.CommitAndOpen();
						}
						catch (Exception err)
						{
							LocalProgress?.Invoke(new ProgressChangedInfo("Ошибка создания внешнего ключа: '" + err.Message + "'"));
							ToolkitLogger.NLog.Error(err, "Ошибка создания внешнего ключа");
						}
						session.CommitAndOpen();
						if (toDatabase.DatabaseServer == DatabaseServerType.PostgreSql)
						{
							createTableBatch = new Batch(toDatabase);
							tableInfo.ForeignKeys.ForEach(key =>
							{
								createTableBatch.AddQuery(new RawQuery(toDatabase,
									"ALTER TABLE " + toDatabase.Naming.GetTableName(tableInfo.Name) + " VALIDATE CONSTRAINT " +
									PostgreSqlExtensions.GetConstraintName(toDatabase.Schema, key.Name, toDatabase.ServerVersion))
								{
									IgnoreExceptions = true
								});
							});
							createTableBatch.Execute();
							session.Commit();
						}
					}
				}
				catch (Exception error)
				{
					ToolkitLogger.NLog.Error(error, $"{nameof(CopyTable)}: CreateForeignKeys '{toDatabase.DatabaseName}'.'{tableInfo.Name}'");
					throw;
				}
				createdObjectsForeignKeys++;
				LocalProgress?.Invoke(new ProgressChangedInfo("Создание внешних ключей для \"" + tableInfo.Name + "\"", createdObjectsForeignKeys, tables.Count));
			}
		}

		/// <summary>
		/// Runs the scalar-function setup group for the destination's database engine in one
		/// destination session before any table is copied.
		/// </summary>
		internal override void CreateObligatoryLogic(DatabaseGateway toDatabase)
		{
			using (var session = toDatabase.CreateSession())
			{
				SetupConfiguration configuration = ConvertersFactory.CreateConfiguration(toDatabase);
				ConvertersFactory.LoadDatabaseDetails(Database, configuration);
				var systemObjectsAction = new SetupActionGroup(Strings.Texts.CreatingSystemObjects)
				{
					Token = Token,
					Database = toDatabase.Clone()
				};
				var engine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);
				systemObjectsAction.Add(SetupActionGroupFactory.CreateSetupActionGroup<ScalarFunctions>(9, "Programmability.Functions.Scalar", engine));
				ExecuteActions(systemObjectsAction, toDatabase);
				session.Commit();
			}
		}

		/// <summary>
		/// Other server types throw NotSupportedException before a session is opened. The action
		/// group always holds the stored, Oracle-logic, program-version and database-version
		/// actions, the PostgreSQL access-rights functions and the special logic. Oracle adds its
		/// packages. SQL Server adds the xRefsIntArrayTable type. SQL Server and PostgreSQL add
		/// access-rights functions, procedures and required maintenance actions, in that order.
		/// </summary>
		internal override void CreateStoredProcs(DatabaseGateway toDatabase)
		{
			bool isSS = false, isORA = false, isPG = false;
			if (toDatabase.DatabaseServer == DatabaseServerType.SqlServer)
			{
				isSS = true;
			}
			else if (toDatabase.DatabaseServer == DatabaseServerType.Oracle)
			{
				isORA = true;
			}
			else if (toDatabase.DatabaseServer == DatabaseServerType.PostgreSql)
			{
				isPG = true;
			}
			else
			{
				throw new NotSupportedException(toDatabase.DatabaseServer.ToString());
			}
			using (var session = toDatabase.CreateSession())
			{
				SetupConfiguration configuration = ConvertersFactory.CreateConfiguration(toDatabase);
				ConvertersFactory.LoadDatabaseDetails(Database, configuration);
				var systemObjectsAction = new SetupActionGroup(Strings.Texts.CreatingSystemObjects)
				{
					Token = Token,
					Database = toDatabase.Clone()
				};

				SystemLogicActionsFactory.CreateStoredLogicActions(configuration, systemObjectsAction, true);
				SystemLogicActionsFactory.CreateOracleLogicActions(configuration, systemObjectsAction);
				SystemLogicActionsFactory.CreateUpdateProgramVersionActions(configuration, systemObjectsAction, true);
				SystemLogicActionsFactory.CreateUpdateDatabaseVersionActions(configuration, systemObjectsAction, true);

				if (isORA)
				{
					systemObjectsAction.Add(new CreateOraclePackages());
				}
				if (isSS)
				{
					systemObjectsAction.Add(new RawQueryAction(
						RepositoryQueries.GetQuery(toDatabase, "Create_xRefsIntArrayTable", SqlValidatorMode.None), "Создание табличного типа 'xRefsIntArrayTable'"));
				}
				AccessRightsActionsFactory.AddPostgreARFunctionActions(configuration, systemObjectsAction);
				if (isSS || isPG)
				{
					AccessRightsActionsFactory.DeleteARFunctionActions(configuration, systemObjectsAction);
					MaintenanceActionsFactory.CreateTemplateActions(systemObjectsAction);
					AccessRightsActionsFactory.CreateARFunctionActions(configuration, systemObjectsAction);
					MaintenanceActionsFactory.AddRequiredMaintenanceActions(configuration, systemObjectsAction);
					AccessRightsActionsFactory.CreateSpecialARFunctionActions(configuration, systemObjectsAction);
					AccessRightsActionsFactory.DeleteARCProcedureActions(configuration, systemObjectsAction);
					AccessRightsActionsFactory.CreateARCProcedureActions(configuration, systemObjectsAction);
				}
				SystemLogicActionsFactory.CreateSpecialLogicActions(configuration, systemObjectsAction);
				ExecuteActions(systemObjectsAction, toDatabase);
				session.Commit();
			}
		}

		/// <summary>
		/// On SQL Server and PostgreSQL the two storage-management procedures are dropped and
		/// recreated; the PostgreSQL drop names the four-varchar signature. The RefreshAccesses
		/// switch chooses between a full access-rights cache refresh and a stage-access refresh.
		/// The session is rolled back when cancellation was requested and committed otherwise.
		/// </summary>
		internal override void PerformMaintenanceActions(DatabaseGateway toDatabase)
		{
			using (var session = toDatabase.CreateSession())
			{
				SetupConfiguration configuration = ConvertersFactory.CreateConfiguration(toDatabase);
				var setupActionGroup = new SetupActionGroup(Strings.Texts.CreatingSystemObjects)
				{
					Token = Token,
					Database = toDatabase.Clone()
				};
				var engine = SelroLia.DOCs.Database.Extensions.DatabaseServerTypeExtension.GetDatabaseEngine(configuration.Database.Platform);
				bool isSs = configuration.Database.Platform == DatabaseServerType.SqlServer;
				bool isPg = configuration.Database.Platform == DatabaseServerType.PostgreSql;
				if (isSs || isPg)
				{
					setupActionGroup.Add(new HiddenQueryAction("Setup.DropProcedure", SqlValidatorMode.None, StoredProcedures.StorageManagementEntityListExcludeUnreferenced.ToString(), string.Empty));
					setupActionGroup.Add(new HiddenQueryAction("Setup.DropProcedure", SqlValidatorMode.None, StoredProcedures.StorageManagementDropAllTempTables.ToString(), isPg ? "varchar, varchar, varchar, varchar" : string.Empty));
					setupActionGroup.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.StorageManagementDropAllTempTables, "Programmability.StoredProcedures", engine, itemType: RDBMSItemType.IsProcedure));
					setupActionGroup.Add(new CreateDatabaseObjectAction<StoredProcedures>(StoredProcedures.StorageManagementEntityListExcludeUnreferenced, "Programmability.StoredProcedures", engine, itemType: RDBMSItemType.IsProcedure));
				}
				MaintenanceActionsFactory.AddRequiredMaintenanceActions(configuration, setupActionGroup);
				if (configuration.Switches.RefreshAccesses)
				{
					setupActionGroup.Add(new RefreshAccessRightsCache());
				}
				else
				{
					setupActionGroup.Add(new RefreshStagesAccesses(Strings.Texts.RefreshingStagesAccesses));
				}
				AccessRightsActionsFactory.SetMandatorySupportInReferences(setupActionGroup);
				AccessRightsActionsFactory.SetCredentialsSupportInReferences(setupActionGroup);
				setupActionGroup.Add(new RefreshUsersAccessLevelsAction());
				setupActionGroup.Add(new RebuildExtParametersViewsAction());
				ExecuteActions(setupActionGroup, toDatabase);
				if (Token.IsCancellationRequested)
				{
					session.Rollback();
				}
				else
				{
					session.Commit();
				}
			}
		}

		/// <summary>
		/// Builds a SELECT on the source table with one source column for each destination field,
		/// matched by name, so reader ordinals line up with the insert parameters.
		/// </summary>
		internal static SelectQueryBuilder CreateSelectQuery(DatabaseGateway database, DatabaseGateway toDatabase, TableInfo tableInfo, TableInfo destTable)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(database, null);
			ArgumentsValidator.ThrowIfTableInfoIsNullOrInvalid(tableInfo, null);

			DatabaseNaming naming = database.Naming;
			SelectQueryBuilder query = SelectQueryBuilder.Create(naming.GetTableName(tableInfo.Name), database);
			// The source columns are selected in the destination's order, the order of the insert.
			destTable.Fields.ForEach(field => query.AddField(naming.GetFieldName(tableInfo.FindField(field.Name).Name)));
			return query;
		}

		/// <summary>
		/// Produces "INSERT INTO t (a,b) VALUES (p1,p2)" with one destination-typed parameter per
		/// destination field, in field order. Each VALUES entry is the text GetConvertedValue
		/// returns for its parameter. The dictionary links each parameter name to its field.
		/// </summary>
		internal static DbCommand CreateInsertCommand(DatabaseGateway database, DatabaseGateway toDatabase, TableInfo destTable, TableInfo sourceTable)
		{
			ArgumentsValidator.ThrowIfDatabaseIsNull(toDatabase, nameof(toDatabase));
			ArgumentsValidator.ThrowIfTableInfoIsNullOrInvalid(destTable, nameof(destTable));

			int fieldsCount = destTable.Fields.Count;
			StringBuilder insertString = new StringBuilder();
			List<DbParameter> parameters = new List<DbParameter>(fieldsCount);
			List<string> fieldsNames = new List<string>(fieldsCount);
			Dictionary<string, FieldInfo> parametersDicionary = new Dictionary<string, FieldInfo>(fieldsCount);
			insertString.Append("INSERT INTO " + toDatabase.Naming.GetTableName(destTable.Name) + " (");
			foreach (FieldInfo field in destTable.Fields)
			{
				fieldsNames.Add(toDatabase.Naming.GetFieldName(field.Name));
				DbParameter parameter = toDatabase.ValuesManager.CreateParameter(field.Type, field.Length, null, field.Nullable, field.Type, false, "");
				parametersDicionary[parameter.ParameterName] = field;
				parameters.Add(parameter);
			}
			insertString.Append(fieldsNames.Join(",")).Append(") VALUES (").Append(parameters.ConvertAll(par => GetConvertedValue(par, database, toDatabase, destTable, sourceTable, parametersDicionary)).Join(",")).Append(")");
			return toDatabase.CreateCommand(insertString.ToString(), parameters.ToArray(), CommandType.Text);
		}

		/// <summary>
		/// Looks up the field for the parameter, which throws KeyNotFoundException for an unknown
		/// name, and returns the parameter name as the placeholder text for the VALUES list.
		/// </summary>
		private static string GetConvertedValue(DbParameter toParameter, DatabaseGateway database, DatabaseGateway toDatabase, TableInfo destTable, TableInfo sourceTable, Dictionary<string, FieldInfo> parametersDictionary)
		{
			FieldInfo dstField = parametersDictionary[toParameter.ParameterName];
			return toParameter.ParameterName;
		}
	}
}
