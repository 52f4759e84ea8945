/*
 * Copies a whole database from one gateway to another and then rebuilds what depends on the copied
 * data. Convert picks the tables, copies each one in parallel through TaskCopyTable and CopyTable,
 * and gathers the tables that have foreign keys. Once every table has finished, it creates those
 * foreign keys, then runs the optional stored procedure, tree function and maintenance stages
 * chosen by the options flags. Each parallel task works on its own clones of the source and target
 * gateways. Progress goes to two callbacks: Progress for overall stages and LocalProgress for rows
 * within a table.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Converters
{
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Data.SqlClient;
	using System.Threading;
	using System.Threading.Tasks;
	using Common;
	using Common.Extensions;
	using Data;
	using Database;
	using Database.Select;
	using Database.Structure;
	using Database.Structure.TableModel;
	using DatabaseObjects;
	using DatabaseObjects.Enums;
	using DatabaseObjects.Gateways;
	using SelroLia.DOCs.DatabaseToolkit.Actions;
	using SelroLia.DOCs.DatabaseToolkit.Enums;
	using SelroLia.DOCs.DatabaseToolkit.Setup;
	using Properties;

	/// <summary>
	/// SQL-based converter: the target can be SQL Server, which gets a bulk copy, or another server
	/// (PostgreSQL or Oracle), which gets row-by-row inserts.
	/// </summary>
	class SqlDatabaseConverter : DatabaseConverter
	{
		#region Constructors

		public SqlDatabaseConverter(DatabaseGateway database, CancellationToken token, DatabaseConverterOptions options, 
			Action<String, Int32, Int32> progress, Action<String, Int64, Int64> localProgress, Func<String, Boolean> canConvertTable, 
			String restoreFromTable = null, Int64 skipRows = 0) :
			base(database, token, options, progress, localProgress, canConvertTable, restoreFromTable, skipRows) {}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Runs every stage in order, and each later stage depends on the earlier ones: tables are
		/// copied first, then foreign keys are added across the copied tables, then the optional
		/// procedures, functions and maintenance stages run.
		/// </summary>
		public override void Convert(DatabaseGateway toDatabase)
		{
			List<String> tables = DatabaseToolkit.ReadTablesList(Database, ReadTablesOptions.Default);

			// The system table named by SystemTables.Database is never copied, whatever
			// CanConvertTable says.
			tables.Remove(SystemTables.Database.EnumToString());
			if (this.CanConvertTable != null)
				tables.RemoveAll(table => !this.CanConvertTable(table));

			// Resuming drops every table listed before RestoreFromTable. For example, with tables
			// [A, B, C, D] and RestoreFromTable "C", the index is 2 and A and B are removed. An
			// index of 0 or -1 (first table or not found) leaves the list unchanged.
			if (!String.IsNullOrEmpty(this.RestoreFromTable))
			{
				Int32 restoreIndex = tables.IndexOf(this.RestoreFromTable);

				if (restoreIndex > 0)
					tables.RemoveRange(0, restoreIndex);
			}

			// The total counts one step per table plus one per optional stage that is switched on.
			Int32 totalCount = tables.Count;
			if (this.Options.HasFlag(DatabaseConverterOptions.CreateStoredProcs))
				totalCount++;
			if (this.Options.HasFlag(DatabaseConverterOptions.CreateAutoFunctions))
				totalCount++;
			if (this.Options.HasFlag(DatabaseConverterOptions.PerformMaintenanceActions))
				totalCount++;

			// Collects the tables that have foreign keys, filled from the parallel callbacks. It
			// doubles as the lock object for the shared position counter.
			List<TableInfo> tablesFk = new List<TableInfo>();
			
			// With this token, cancelling makes Parallel.ForEach throw OperationCanceledException.
			// Errors inside a table task come out of the loop as an AggregateException.
			ParallelOptions options = new ParallelOptions { CancellationToken = this.Token, MaxDegreeOfParallelism = this.MaxDegreeOfParallelism };
			Int32 position = 0;

			Parallel.ForEach(tables, options, table =>
			{
				if (this.Progress != null)
					this.Progress(String.Format("Копирование таблицы '{0}'", table), position, totalCount);
				// The callback runs in TaskCopyTable's finally block, so position advances for
				// every table, including failed or skipped ones.
				this.TaskCopyTable(toDatabase, table, ti =>
				{
					lock (tablesFk)
					{
						position++;
						// Only tables with at least one foreign key are kept. CreateForeignKeys
						// relies on this.
						if (ti != null)
							if (ti.ForeignKeys?.Count > 0)
								tablesFk.Add(ti);
					}
				});
			});
			
			this.Progress?.Invoke("Завершение записи в таблицы", 0, 0);

			// Blocks the calling thread for a fixed five seconds after all table tasks have
			// returned and before foreign key creation starts.
			System.Threading.Thread.Sleep(5000);

			this.Progress?.Invoke("Создание внешних ключей", 0, 0);
			this.CreateForeignKeys(toDatabase, tablesFk);
			// These checks catch cancellation that arrives after the parallel loop. Each one stops
			// the remaining stages but keeps what earlier stages wrote.
			if (this.Token.IsCancellationRequested)
				return;
			if ((this.Options & DatabaseConverterOptions.CreateStoredProcs) == DatabaseConverterOptions.CreateStoredProcs)
			{
				this.Progress?.Invoke("Создание хранимых процедур и функций", 0, 0);
				this.CreateStoredProcs(toDatabase);
				if (this.Token.IsCancellationRequested)
					return;
			}
			if ((this.Options & DatabaseConverterOptions.CreateAutoFunctions) == DatabaseConverterOptions.CreateAutoFunctions)
			{
				this.Progress?.Invoke("Создание функций для древовидных справочников", 0, 0);
				this.CreateAutoFunctions(toDatabase);
				if (this.Token.IsCancellationRequested)
					return;
			}
			if ((this.Options & DatabaseConverterOptions.PerformMaintenanceActions) == DatabaseConverterOptions.PerformMaintenanceActions)
			{
				this.Progress?.Invoke("Обязательное обслуживание базы данных", 0, 0);
				this.PerformMaintenanceActions(toDatabase);
			}

			this.Progress?.Invoke("Конвертация успешно завершена", 0, 0);
		}

		/// <summary>
		/// Reads the table description from a source clone and then copies it through a target
		/// clone. taskFinished is called exactly once, in the finally block, even on cancel, on a
		/// missing table or on an exception.
		/// </summary>
		private void TaskCopyTable(DatabaseGateway toDatabase, String table, Action<TableInfo> taskFinished)
		{
			TableInfo tableInfo = null;

			try
			{
				if (this.Token.IsCancellationRequested)
					return;

				// Each parallel task gets its own clone of the source gateway, so no two tasks
				// share one gateway. The clone is disposed as soon as the description has been
				// read.
				using (var database = Database.Clone())
					tableInfo = this.GetTableInfo(database, table, false);

				if (tableInfo == null)
					return;

				using (var database = toDatabase.Clone())
				{
					// When ConvertTables is off, no data is copied, but the table description is
					// still passed back. Its foreign keys are therefore still created later.
					if ((this.Options & DatabaseConverterOptions.ConvertTables) == DatabaseConverterOptions.ConvertTables)
						this.CopyTable(database, tableInfo);
				}
			}
			finally
			{
				taskFinished(tableInfo);
			}
		}

		/// <summary>
		/// The target clone is passed through, and the description is read inside a session opened
		/// on it. When the table is missing, the result is null unless throwIfNotExists is set.
		/// TaskCopyTable passes false, so missing tables are skipped quietly.
		/// </summary>
		internal override TableInfo GetTableInfo(DatabaseGateway database, String tableName, Boolean throwIfNotExists)
		{
			if (database == null)
				throw new ArgumentNullException("database");

			if (String.IsNullOrWhiteSpace(tableName))
				throw new ArgumentNullException("tableName");

			using (database.CreateSession())
			{
				TableInfo tableInfo = DatabaseToolkit.ReadTableInfo(database, tableName);

				if (throwIfNotExists && tableInfo == null)
					throw new Exception(String.Format(Properties.Resources.TableNotExists, tableName, database.DatabaseName));

				return tableInfo;
			}
		}

		internal override void CopyTable(DatabaseGateway toDatabase, TableInfo sourceTable)
		{
			// Resets the target table's sequence from the identity column, so that later inserts
			// continue after the copied values. It does nothing when the table has no identity
			// field. Errors are logged and rethrown.
			void EmbeddedResetSequence(FieldInfo sequenceField)
			{
				try
				{
					if (sequenceField != null)
						toDatabase.ResetTableSequence(sourceTable.Name, sequenceField.Name);
				}
				catch (Exception e)
				{
					ToolkitLogger.NLog.Error(e, $"{nameof(this.CopyTable)}: ResetTableSequence for '{toDatabase}'.'{sourceTable.Name}'");
					throw;
				}
			}

			if (toDatabase == null)
				throw new ArgumentNullException("toDatabase");

			TableInfo.Check(sourceTable);

			using (var sourceDatabase = Database.Clone())
			{
				DateTime startDate = DateTime.Now;

				using (sourceDatabase.CreateSession())
				{
					FieldInfo identityField = sourceTable.Fields.Find(@field => @field.Identity);
					// Without an identity column the count falls back to COUNT over "*".
					String identityName = identityField?.Name ?? "*";

					SelectQueryBuilder countQuery = SelectQueryBuilder.Create(sourceDatabase.GetTableName(sourceTable.Name), sourceDatabase);
					countQuery.SelectMode = SelectMode.Count;
					countQuery.SelectAllField = sourceDatabase.GetFieldName(identityName);
					Int64 totalRows = countQuery.ExecuteScalar<Int64>();

					Int64 skipRows = 0;
					// SkipRows applies only to the table the run resumes from. Every other table
					// starts from row zero.
					if (sourceTable.Name == this.RestoreFromTable)
					{
						skipRows = this.SkipRows;
					}

					// On a fresh copy the target table is dropped and recreated empty. When
					// resuming, the existing target table and its rows are kept.
					if (skipRows <= 0)
					{
						this.CreateEmptyTable(toDatabase, sourceTable);
						if (this.Token.IsCancellationRequested)
							return;
					}

					// Select data if source table not empty
					if (totalRows > 0)
					{
						SelectQueryBuilder selectQueryBuiler = sourceDatabase.CreateSelectQuery(sourceTable);
						// With an identity column, resumed rows are skipped by the query's Offset.
						// Without one, the reader loop below skips them one by one.
						if (skipRows > 0 && identityField != null) selectQueryBuiler.Offset = skipRows;

						// Direct copy data from other database to current database
						if (toDatabase.DatabaseServer == DatabaseServerType.SqlServer)
						{
							// The source reader is cast to SqlDataReader inside SqlBulkCopy, so
							// this path expects the source gateway to return one. On this path
							// only the Offset set above limits the rows; the manual skip applies
							// only to the insert loop.
							this.SqlBulkCopy(sourceDatabase, toDatabase, selectQueryBuiler, sourceTable, totalRows);
							EmbeddedResetSequence(identityField);
						}
						else // Copy data manually (Postgre/Oracle)
						{
							var insertCommand = toDatabase.CreateInsertCommand(sourceTable);
							Int64 row_all = 0;
							Int32 row_added = 0;

							// A single insert slower than this forces an early commit, even before
							// 10000 rows.
							TimeSpan maxTimeEntering = TimeSpan.FromSeconds(3);

							try
							{
								//Совершение записей
								toDatabase.CommandTimeout = 36000;

								using (var session = toDatabase.CreateSession())
								{
									using (DbDataReader reader = sourceDatabase.ExecuteReader(selectQueryBuiler.ToString(), -1))
									{
										DateTime log_lasttime = DateTime.Now;
										while (reader.Read())
										{
											DateTime rowStartDate = DateTime.Now;
											
											// Пропускаем первые строки
											if (skipRows > 0 && identityField == null && row_all < skipRows)
											{
												row_added++;
												if (++row_all % 10000 == 0)
												{
													TimeSpan elapsedTime = DateTime.Now - log_lasttime;
													String message = String.Format("'{0}': {1} из {2} строк пропущено ({3})", 
														sourceTable.Name, row_all, totalRows, StringsHelper.GetTimeSpanString(elapsedTime, false));
													this.LocalProgress?.Invoke(message, skipRows, totalRows);
													ToolkitLogger.NLog.Info(message);
													log_lasttime = DateTime.Now;
												}

												continue;
											}

											// On cancel, the rows written so far are committed and
											// the sequence is reset. The method then returns
											// before indexes are built or the final message is
											// sent.
											if (this.Token.IsCancellationRequested)
											{
												session.Commit();
												EmbeddedResetSequence(identityField);
												return;
											}

											// The same insert command is reused for every row;
											// only its parameter values change.
											this.FillInsertCommandFrom(reader, insertCommand, sourceTable);
											insertCommand.ExecuteNonQuery();

											TimeSpan rowWorkTime = DateTime.Now - rowStartDate;
											rowStartDate = DateTime.Now;

											// Commits and opens a new transaction every 10000
											// counted rows, or after any single row that took over
											// three seconds, so one transaction never holds the
											// whole table.
											if (++row_added % 10000 == 0 || rowWorkTime > maxTimeEntering)
											{
												session.CommitAndOpen();

												TimeSpan diff = DateTime.Now - log_lasttime;
												String message = String.Format("'{0}'> записано строк: {1} из {2} ({3})", 
													sourceTable.Name, row_added, totalRows, StringsHelper.GetTimeSpanString(diff, false));
												this.LocalProgress?.Invoke(message, row_added, totalRows);
												ToolkitLogger.NLog.Info(message);
												log_lasttime = DateTime.Now;
											}
										}
										reader.Close();
									}
									session.Commit();
								}
							}
							catch (Exception e)
							{
								// The logged message includes how many rows were processed before
								// the failure.
								String message = String.Format("{0}: Копирование таблицы '{1}'.'{2}' в " +
									"'{3}'.'{4}', ", nameof(this.CopyTable), sourceDatabase.DatabaseName, sourceTable.Name,
									toDatabase, sourceTable.Name) + String.Format("строк обработано: {0} из {1}", row_added, totalRows);
								ToolkitLogger.NLog.Error(e, message);
								throw;
							}
						}
					}

					// Обновляем Identity
					EmbeddedResetSequence(identityField);
					if (this.Token.IsCancellationRequested)
						return;

					// Create indexes after copy data
					if (skipRows <= 0) this.CreateIndexes(toDatabase, sourceTable);

					// Send final log message
					TimeSpan totalTime = DateTime.Now - startDate;
					// The final message reports totalRows from the count query taken before
					// copying.
					String results = String.Format("Таблица '{0}' скопирована (строк: {1}, время: {2})", 
						sourceTable.Name, totalRows, StringsHelper.GetTimeSpanString(totalTime, false));
					this.LocalProgress?.Invoke(results, totalRows, totalRows);
				}
			}
		}

		/// <summary>
		/// Fills parameters by position. Parameter i, reader column i and sourceTable.Fields[i]
		/// must all describe the same column.
		/// </summary>
		private void FillInsertCommandFrom(DbDataReader reader, DbCommand insertCommand, TableInfo sourceTable)
		{
			for (Int32 i = 0; i < insertCommand.Parameters.Count; i++)
			{
				if (ParameterTypeInfo.IsString(sourceTable.Fields[i].Type))
				{
					// String columns are read through GetNotNullTerminatedString, which takes the
					// field's Nullable flag.
					insertCommand.Parameters[i].Value = reader.GetNotNullTerminatedString(i, sourceTable.Fields[i].Nullable);
				}
				else
				{
					var valueDateTimeOffset = reader.GetValue(i);
					// A DateTimeOffset is stored as its DateTime part, so the offset is dropped.
					// For example, 10:00 +03:00 is written as 10:00.
					if (valueDateTimeOffset is DateTimeOffset)
						valueDateTimeOffset = ((DateTimeOffset)valueDateTimeOffset).DateTime;

					insertCommand.Parameters[i].Value = valueDateTimeOffset;
				}
			}
		}

		private void CreateEmptyTable(DatabaseGateway toDatabase, TableInfo sourceTable)
		{
			try
			{
				// Create empty table and base indexes
				using (var session = toDatabase.CreateSession())
				{
					// The drop and the create statements run as one batch and commit together.
					// Only the table itself is created here; indexes and constraints come later.
					var queryBatch = new Batch(toDatabase);
					var dropTable = new DeleteTableQueryBuilder(
						toDatabase.GetTableName(sourceTable.Name), toDatabase);
					queryBatch.AddQuery(dropTable);
					queryBatch.AddBatch(sourceTable.BuildCreateTableBatch(toDatabase, TableInfoCreateOptions.CreateTable));
					queryBatch.Execute();
					session.Commit();
				}
			}
			catch (Exception e)
			{
				ToolkitLogger.NLog.Error(e, $"{nameof(this.CopyTable)}: Create '{toDatabase.DatabaseName}'.'{sourceTable.Name}'");
				throw;
			}
		}

		private void SqlBulkCopy(DatabaseGateway sourceDatabase, DatabaseGateway toDatabase, Query selectQuery, 
			TableInfo sourceTable, Int64 totalRows)
		{
			try
			{
				using (var session = toDatabase.CreateSession())
				{
					using (SqlDataReader sourceReader =
						(SqlDataReader)sourceDatabase.ExecuteReader(selectQuery.ToString(), -1)) // Reading all table rows
					{
						using (SqlBulkCopy copyCommand = new SqlBulkCopy((SqlConnection)toDatabase.Connection))
						{
							// The destination is the plain table name, not the name returned by
							// GetTableName.
							copyCommand.DestinationTableName = sourceTable.Name;
							// The SqlRowsCopied event fires every 10000 rows with the running
							// total, which goes on to LocalProgress.
							copyCommand.NotifyAfter = 10000;

							copyCommand.SqlRowsCopied += (sender, e) =>
							{
								this.LocalProgress?.Invoke(sourceTable.Name, e.RowsCopied, totalRows);
							};

							copyCommand.WriteToServer(sourceReader);
							copyCommand.Close();
						}
					}
					session.Commit();
				}
			}
			catch (Exception e)
			{
				ToolkitLogger.NLog.Error(e, $"{nameof(this.CopyTable)}: SqlBulkCopy '{sourceDatabase.DatabaseName}'.'{sourceTable.Name}' > " +
					$"'{toDatabase}'.'{sourceTable.Name}'");
				throw;
			}
		}

		private void CreateIndexes(DatabaseGateway toDatabase, TableInfo sourceTable)
		{
			try
			{
				if (sourceTable != null && sourceTable.Indexes?.Count > 0)
				{
					using (var session = toDatabase.CreateSession())
					{
						var queryBatch = new Batch(toDatabase);
						queryBatch.AddBatch(sourceTable.BuildCreateTableBatch(toDatabase, TableInfoCreateOptions.CreateIndexes));

						// Extend the query timeout while the indexes are built
						using (new FixValue<Int32>(toDatabase, nameof(toDatabase.CommandTimeout), 36000, true))
							queryBatch.Execute();
						session.Commit();
					}
				}
			}
			catch (Exception e)
			{
				ToolkitLogger.NLog.Error(e, $"{nameof(this.CopyTable)}: Create indexes for '{toDatabase}'.'{sourceTable.Name}'");
				throw;
			}
		}

		/// <summary>
		/// For each table, drops its existing foreign keys, commits, and then creates them again
		/// from the table description. position counts finished tables for LocalProgress.
		/// </summary>
		internal override void CreateForeignKeys(DatabaseGateway toDatabase, List<TableInfo> tables)
		{
			Int32 position = 0;
			foreach (TableInfo tableInfo in tables)
			{
				// A cancel or a null key list stops the loop. Foreign keys already created stay in
				// place.
				if (this.Token.IsCancellationRequested || tableInfo.ForeignKeys == null)
					break;
				// Tables passed from Convert each have at least one key, so this exit is not
				// reached on that path.
				if (tableInfo.ForeignKeys.Count == 0)
					return;

				try
				{
					using (var session = toDatabase.CreateSession())
					{
						var queryBatch = new Batch(toDatabase);
						
						//Drop FK before create them
						tableInfo.ForeignKeys.ForEach(key =>
						{
							var dropFk = new DeleteForeignKeyQueryBuilder(
								toDatabase.GetTableName(tableInfo.Name), toDatabase.GetConstraintName(key.Name), toDatabase);
							queryBatch.AddQuery(dropFk);
						});
						queryBatch.Execute();
						// The drops are committed before creation starts, so a failure while
						// creating leaves those keys dropped.
						session.CommitAndOpen();

						//Create referencse
						queryBatch = new Batch(toDatabase);
						queryBatch.AddBatch(tableInfo.BuildCreateTableBatch(toDatabase, TableInfoCreateOptions.CreateConstraints));
						queryBatch.Execute();
						session.CommitAndOpen();

						// Для Postgre все новые внешние ключи создаются как "NOT VALID",
						// что ускоряет их первоначальное создания на больших объемах данных,
						// однако такие ключи работают некорректно, поэтому необходимо применить
						// к ним команду на проверку корректности VALIDATE CONSTRAINT
						if (toDatabase.DatabaseServer == DatabaseServerType.PostgreSql)
						{
							queryBatch = new Batch(toDatabase);
							tableInfo.ForeignKeys.ForEach(key =>
							{
								queryBatch.AddQuery(new RawQuery(toDatabase, $"ALTER TABLE {toDatabase.GetTableName(tableInfo.Name)} " +
									$"VALIDATE CONSTRAINT {key.Name.GetConstraintName()}"));
							});
							queryBatch.Execute();
							session.Commit();
						}
					}
				}
				catch (Exception e)
				{
					ToolkitLogger.NLog.Error(e, $"{nameof(this.CopyTable)}: CreateForeignKeys '{toDatabase.DatabaseName}'.'{tableInfo.Name}'");
					throw;
				}
				position++;

				this.LocalProgress?.Invoke($"Создание внешних ключей для \"{tableInfo.Name}\"",
					position, tables.Count);
			}
		}

		/// <summary>
		/// Configuration is built for the target, while database details are loaded from the source
		/// gateway. The action group then runs on a clone of the target in the order the actions
		/// were added.
		/// </summary>
		internal override void CreateStoredProcs(DatabaseGateway toDatabase)
		{
			using (var session = toDatabase.CreateSession())
			{
				// Готовим конфигурацию создания БД
				SetupConfiguration configuration = ConvertersFactory.CreateConfiguration(toDatabase);
				ConvertersFactory.LoadDatabaseDetails(this.Database, configuration);

				// Создание хранимых процедур
				SetupActionGroup storedProceduresActions =
					new SetupActionGroup(Properties.Resources.CreatingSystemObjects) { Token = this.Token };
				storedProceduresActions.Database = toDatabase.Clone();

				DatabaseEngine engine = configuration.Database.Platform.GetDatabaseEngine();

				Boolean isMssql = configuration.Database.Platform == DatabaseServerType.SqlServer;
				Boolean isPostgres = configuration.Database.Platform == DatabaseServerType.PostgreSql;
				Boolean isOracle = configuration.Database.Platform == DatabaseServerType.Oracle;

				SystemLogicActionsFactory.CreateOracleLogicActions(configuration, storedProceduresActions);
				SystemLogicActionsFactory.CreateUpdateProgramVersionActions(configuration, storedProceduresActions, true);
				SystemLogicActionsFactory.CreateUpdateDatabaseVersionActions(configuration, storedProceduresActions, true);

				// Oracle targets also get the package creation action. SQL Server and PostgreSQL
				// targets instead get the drop and create steps for the access rights functions
				// and procedures below.
				if (isOracle)
					storedProceduresActions.Add(new CreateOraclePackages());

				AccessRightsActionsFactory.AddPostgreARFunctionActions(configuration, storedProceduresActions);

				if (isMssql || isPostgres)
				{
					AccessRightsActionsFactory.DeleteARFunctionActions(configuration, storedProceduresActions);
					AccessRightsActionsFactory.CreateARFunctionActions(configuration, storedProceduresActions);
					AccessRightsActionsFactory.CreateSpecialARFunctionActions(configuration, storedProceduresActions);
					AccessRightsActionsFactory.DeleteARCProcedureActions(configuration, storedProceduresActions);
					AccessRightsActionsFactory.CreateARCProcedureActions(configuration, storedProceduresActions);
				}
				SystemLogicActionsFactory.CreateSpecialLogicActions(configuration, storedProceduresActions);

				// The session is committed after the actions run whether or not the token was
				// cancelled. The other two stages roll back on cancel.
				this.ExecuteActions(storedProceduresActions, toDatabase);
				session.Commit();
			}
		}

		/// <summary>
		/// Queues one action per hierarchy id. Each action runs that hierarchy's automatic function
		/// SQL on the action group's clone. The session is committed, or rolled back if cancelled.
		/// </summary>
		internal override void CreateAutoFunctions(DatabaseGateway toDatabase)
		{
			using (var session = toDatabase.CreateSession())
			{
				// Готовим конфигурацию создания БД
				SetupConfiguration configuration = ConvertersFactory.CreateConfiguration(toDatabase);

				SetupActionGroup actions =
					new SetupActionGroup(Properties.Resources.CreatingSystemObjects) { Token = this.Token };
				actions.Database = toDatabase.Clone();

				Boolean isMssql = configuration.Database.Platform == DatabaseServerType.SqlServer;
				Boolean isPostgres = configuration.Database.Platform == DatabaseServerType.PostgreSql;
				Boolean isOracle = configuration.Database.Platform == DatabaseServerType.Oracle;

				ParameterGroupsGateway parameterGroupsGateway = new ParameterGroupsGateway(toDatabase, null);
				foreach (Int32 hierarchyId in ReferencesHelper.GetHierarchyIds(toDatabase))
				{
					// The SQL list is built now, while the actions are queued. The delegate only
					// executes it later, when ExecuteActions runs.
					var autoFns = parameterGroupsGateway.CreateAutoFunctionsList(hierarchyId, null);
					actions.Add(new DelegateAction(() => autoFns.ForEach(sql =>
						actions.Database.ExecuteNonQuery(sql, -1)), Properties.Resources.CreatingSystemObjects));
				}

				this.ExecuteActions(actions, toDatabase);
				if (!this.Token.IsCancellationRequested)
					session.Commit();
				else
					session.Rollback();
			}
		}

		/// <summary>
		/// On SQL Server and PostgreSQL, drops and recreates two maintenance procedures. It then
		/// adds the every-time maintenance actions and one access refresh action. The session is
		/// committed, or rolled back on cancel.
		/// </summary>
		internal override void PerformMaintenanceActions(DatabaseGateway toDatabase)
		{
			using (var session = toDatabase.CreateSession())
			{
				// Готовим конфигурацию создания БД
				SetupConfiguration configuration = ConvertersFactory.CreateConfiguration(toDatabase);
				
				// Создание хранимых процедур
				SetupActionGroup actions =
					new SetupActionGroup(Properties.Resources.CreatingSystemObjects) { Token = this.Token };
				actions.Database = toDatabase.Clone();

				DatabaseEngine engine = configuration.Database.Platform.GetDatabaseEngine();

				Boolean isMssql = configuration.Database.Platform == DatabaseServerType.SqlServer;
				Boolean isPostgres = configuration.Database.Platform == DatabaseServerType.PostgreSql;
				Boolean isOracle = configuration.Database.Platform == DatabaseServerType.Oracle;

				if (isMssql || isPostgres)
				{
					actions.Add(new HiddenQueryAction("Setup.DropProcedure", new[] {
						StoredProcedures.Maintenance_CreateLinksOptimizeIndexes.ToString(), isPostgres ? "" : "" }));
					// The second array item gives the argument type list used to drop this
					// procedure on PostgreSQL. SQL Server gets an empty string.
					actions.Add(new HiddenQueryAction("Setup.DropProcedure", new[] {
						StoredProcedures.Maintenance_CreateIndex.ToString(), isPostgres ? "varchar, varchar, varchar, varchar" : "" }));
					actions.Add(new CreateDatabaseObjectAction<StoredProcedures>(
						StoredProcedures.Maintenance_CreateIndex, "Programmability.StoredProcedures", engine));
					actions.Add(new CreateDatabaseObjectAction<StoredProcedures>(
						StoredProcedures.Maintenance_CreateLinksOptimizeIndexes, "Programmability.StoredProcedures", engine));
				}

				MaintenanceActionsFactory.AddMaintenanceEveryTimeActions(configuration, actions);
				// The RefreshAccesses switch selects a full access rights cache refresh. Otherwise
				// only stage accesses are refreshed.
				if (configuration.Switches.RefreshAccesses)
					actions.Add(new RefreshAccessRightsCache());
				else
					actions.Add(new RefreshStagesAccesses(Properties.Resources.RefreshingStagesAccesses));

				this.ExecuteActions(actions, toDatabase);
				if (!this.Token.IsCancellationRequested)
					session.Commit();
				else
					session.Rollback();
			}
		}

		#endregion Methods
	}
}
