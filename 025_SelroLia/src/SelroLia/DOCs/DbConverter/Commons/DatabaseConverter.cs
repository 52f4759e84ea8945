/*
 * Provides an abstract base for converting one database into another. It holds the source gateway,
 * cancellation token, options, progress callbacks and table-selection settings, and leaves each
 * conversion step (table info, copying, indexes, foreign keys, sequences, stored procedures,
 * maintenance) to subclasses that implement Convert. ExecuteActions runs a setup action group
 * against a target, routing its events to the log and to the Progress callback. Dispose releases
 * the source gateway once.
 */
namespace SelroLia.DOCs.DbConverter.Commons
{
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.Database.Structure.TableModel;
	using System;
	using System.Collections.Generic;
	using System.Threading;
	using IO = System.IO;
	using SelroLia.DOCs.Model;
	using SelroLia.DOCs.ServerSetup.Actions;
	using SelroLia.DOCs.DatabaseObjects.Gateways;
	using DdxTablesInfoReader.Commons;
	using DdxTablesInfoReader.Commons.Structure;
	using System.Diagnostics;
	using SelroLia.DOCs.Model.Structure;
	using SelroLia.DOCs.DatabaseToolkit;
	using SelroLia.DOCs.ServerResources.Strings;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Extensions;

	public abstract class DatabaseConverter : IDisposable
	{
		/// <summary>
		/// Set at the end of Dispose(bool), so later calls return at once.
		/// </summary>
		private bool alreadyDisposed;

		/// <summary>
		/// Has a private setter so Dispose can clear it; after disposal it reads null.
		/// </summary>
		public DatabaseGateway Database { get; private set; }
		public CancellationToken Token { get; }
		public DatabaseConverterOptions Options { get; }

		public string DatabaseVersion { get; set; }
		public string ProgramVersion { get; set; }

		protected Action<ProgressChangedInfo> Progress { get; }
		protected Action<ProgressChangedInfo> LocalProgress { get; }

		protected Func<string, bool> CanConvertTable { get; }

		protected DdxTablesInfoCache DdxTablesInfo { get; }
		protected string RestoreFromTable { get; }
		protected long SkipRows { get; }

		protected bool PreserveSourceDatabaseTablesStructure { get; }

		/// <summary>
		/// The constructor always assigns this from its argument, so the initializer value of 5 is
		/// replaced on construction.
		/// </summary>
		public int MaxDegreeOfParallelism { get; set; } = 5;

		public DatabaseConverter(
			DatabaseGateway database,
			CancellationToken token,
			int maxDegreeOfParallelism,
			DatabaseConverterOptions options,
			Action<ProgressChangedInfo> progress,
			Action<ProgressChangedInfo> localProgress,
			Func<string, bool> canConvertTable,
			DdxTablesInfoCache ddxTablesInfo,
			string restoreFromTable = null,
			long skipRows = 0,
			bool preserveSourceDatabaseTablesStructure = false)
		{
			// Only the source gateway is checked; the other arguments are stored as given.
			// Progress is invoked with a null check below, so a null Progress callback is
			// tolerated there.
			Database = database ?? throw new ArgumentNullException(nameof(database));
			Token = token;
			this.MaxDegreeOfParallelism = maxDegreeOfParallelism;
			this.Options = options;
			this.Progress = progress;
			this.LocalProgress = localProgress;
			this.CanConvertTable = canConvertTable;
			this.DdxTablesInfo = ddxTablesInfo;
			this.RestoreFromTable = restoreFromTable;
			this.SkipRows = skipRows;
			this.PreserveSourceDatabaseTablesStructure = preserveSourceDatabaseTablesStructure;
		}

		public abstract void Convert(DatabaseGateway toDatabase);

		internal abstract TableInfo GetTableInfo(DatabaseGateway fromDatabase, DatabaseGateway toDatabase, string tableName, bool throwIfNotExists, bool preserveSourceDatabaseTablesStructure);

		internal abstract void CopyTable(DatabaseGateway toDatabase, TableInfo sourceTable, TableInfo destTable);

		internal abstract void UpdateSystemObjects(DatabaseGateway toDatabase);

		internal abstract void ResetSequences(DatabaseGateway toDatabase);

		internal abstract void CreateIndexes(DatabaseGateway toDatabase, List<TableInfo> tables);

		internal abstract void CreateForeignKeys(DatabaseGateway toDatabase, List<TableInfo> tables);
		
		internal abstract void CreateObligatoryLogic(DatabaseGateway toDatabase);

		internal abstract void CreateStoredProcs(DatabaseGateway toDatabase);

		internal abstract void PerformMaintenanceActions(DatabaseGateway toDatabase);

		protected virtual void ExecuteActions(SetupActionGroup actions, DatabaseGateway toDatabase)
		{
			// These are static switches, so they stay off for the whole process after this method
			// returns, not just for this action group.
			AccessRightsCacheGateway.Enabled = false;
			PostgreSqlDatabaseGateway.AllowUsePooling = false;

			// Subscribed before Run so that events raised during the run reach the handlers below.
			actions.Running += OnActionRunning;
			actions.Completed += OnActionCompleted;
			actions.Failed += OnActionFailed;

			try
			{
				ProductConfiguration.SetCurrentThreadCulture();

				actions.Run();
			}
			catch (Exception e)
			{
				// Exceptions from Run are logged and not rethrown, so callers of ExecuteActions do
				// not see a failed run.
				ToolkitLogger.NLog.Error(e);
			}
			finally
			{
				// Runs whether Run succeeded or threw, so the group's connection is closed in both
				// cases.
				actions.CloseConnection();
			}
		}

		protected virtual void OnActionFailed(ActionEventArgs args)
		{
			// Only visible actions are logged as errors; a failed hidden action leaves no entry
			// here.
			if (args.Action.Visible)
				ToolkitLogger.NLog.Error($"   {SelroLia.DOCs.ServerResources.Strings.Texts.ErrorSuffix}: {args.Action}");
		}

		protected virtual void OnActionCompleted(ActionEventArgs args)
		{
			string text = args.Action.ToString();

			// An action whose ToString is empty produces no progress report.
			if (!String.IsNullOrEmpty(text))
			{
				Progress?.Invoke(new ProgressChangedInfo(text));
			}
		}

		protected virtual void OnActionRunning(ActionEventArgs args)
		{
			string text = args.Action.ToString();

			// Visible actions log at Info, and only when they have text; hidden actions log at
			// Trace even when the text is empty.
			if (args.Action.Visible)
			{
				if (!String.IsNullOrEmpty(text))
					ToolkitLogger.NLog.Info(text);
			}
			else
			{
				ToolkitLogger.NLog.Trace(text);
			}

			// Extra messages attached to the event are logged at Info, each indented by four
			// spaces.
			if (args.Messages != null && args.Messages.Length > 0)
				args.Messages.ForEach(m => ToolkitLogger.NLog.Info("    " + m));

			if (!String.IsNullOrEmpty(text))
			{
				Progress?.Invoke(new ProgressChangedInfo(text));
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (alreadyDisposed) return;

			// With disposing false, only the flag is set and the gateway is left untouched.
			if (disposing)
			{
				this.Database?.Dispose(); this.Database = null;
			}

			alreadyDisposed = true;
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
