/*
 * Base for setup steps that work on a database. The public Run raises Running, then opens a
 * session with the command timeout held at the long setup value. It returns early if this step's
 * ActionGuid is already recorded as applied; otherwise it calls the overridable Run(session),
 * records the step, commits and raises Completed. Running, Completed and Failed bubble up the
 * Parent chain, and Database falls back to the parent's, so children can share the connection
 * opened on their parent.
 */
using System;
using System.Diagnostics;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Queries.DatabaseObjects;
using SelroLia.DOCs.ServerResources;
using Strings = SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public abstract class DatabaseAction : DatabaseEntityNameCreator
	{
		public event ActionCompletedEventHandler Completed;

		public event ActionFailedEventHandler Failed;

		public event RunningActionEventHandler Running;

		/// <summary>
		/// Only a successful step that takes at least this long is logged at Info level.
		/// </summary>
		protected static readonly TimeSpan _longOperationsTimeSpan = TimeSpan.FromMinutes(3);

		protected DatabaseAction()
		{
			ActionName = GetType().Name;
			// Each action builds its own administrator session data when it is constructed.
			DefaultSession = ClientSessionData.CreateAdministratorSession();
		}

		public Guid ActionGuid { get; set; }

		public string ActionName { get; set; }

		public override DatabaseGateway Database
		{
			// When no gateway is set on this action, the parent's is used, and that lookup repeats
			// up the chain.
			get { return base.Database ?? Parent?.Database; }
			set { base.Database = value; }
		}

		public virtual string ActionComment { get; set; } = string.Empty;

		public virtual ClientSessionData DefaultSession { get; }

		public virtual DatabaseAction Parent { get; set; }

		public virtual int SelfWeight => 1;

		public virtual string TransactionName => default;

		public virtual bool Visible => SelfWeight != 0;

		public virtual int Weight => SelfWeight;

		public static CommonLoggerCollection ExecuteProcessLoggers { get; set; } = CommonLoggerCollection.CreateEmpty();

		protected static Logger ActionLogger => SelroLia.DOCs.ServerSetup.Actions.ActionsLogger.NLog;

		public void CloseConnection()
		{
			if (Database != null)
			{
				Database.Dispose();
				Database = null;
			}
		}

		public void OpenConnection(DatabaseServerType platform, string server, string database, string user, string password, int port)
		{
			Database = DatabaseGateway.Create(platform, server, user, password, database, port, 600);
		}

		public virtual void Run()
		{
			ProductConfiguration.SetCurrentThreadCulture();
			OnRunning(new ActionEventArgs(this));
			// FixValue is given the gateway, the CommandTimeout property name and the long setup
			// timeout, scoped to this using block around the session.
			using (new FixValue<int>(Database, nameof(DatabaseGateway.CommandTimeout), Timeouts.LongSetupOperationTimeout))
			using (var session = new DatabaseSession(Database, TransactionName))
			{
				var stopwatch = Stopwatch.StartNew();
				try
				{
					// An already applied step leaves here after Running was raised, so neither
					// Completed nor Failed fires and nothing is committed.
					if (IsUpdateActionAlreadyApplied())
					{
						return;
					}

					Run(session);
					// The applied marker is written in the same session as the step's changes,
					// before Commit.
					LogCurrentUpdateAction();

					session.Commit();
					OnCompleted(new ActionEventArgs(this));

					stopwatch.Stop();
					if (stopwatch.Elapsed >= _longOperationsTimeSpan)
					{
						var message = $"Долгое выполнение действия '{GetType().Name}'. Длительность={stopwatch.Elapsed}; Имя='{ToString()}'";
						ActionLogger.Info(message);
					}
				}
				catch
				{
					// A failure in the step, in recording it or in Commit raises Failed and
					// rethrows, and Commit is never reached.
					stopwatch.Stop();
					OnFailed(new ActionEventArgs(this));
					throw;
				}
			}
		}

		protected virtual void OnCompleted(ActionEventArgs args)
		{
			Completed?.Invoke(args);
			// The same args object is passed upward, so every ancestor receives the action that
			// actually finished.
			Parent?.OnCompleted(args);
		}

		protected virtual void OnFailed(ActionEventArgs args)
		{
			Failed?.Invoke(args);
			Parent?.OnFailed(args);
		}

		protected virtual void OnRunning(ActionEventArgs args)
		{
			Running?.Invoke(args);
			Parent?.OnRunning(args);
		}

		/// <summary>
		/// The default does nothing; subclasses put their database work here.
		/// </summary>
		protected virtual void Run(DatabaseSession session)
		{
		}

		private static void WriteMessageToLoggers(string message)
		{
			ExecuteProcessLoggers?.WriteMessageToLoggers(message);
		}

		private bool IsUpdateActionAlreadyApplied()
		{
			// A step without a GUID is never skipped and never recorded.
			if (ActionGuid == Guid.Empty)
			{
				return false;
			}

			var manager = new UpdateActionsAppliedManager(Database);
			bool isApplied = manager.IsActionApplied(ActionGuid);

			if (isApplied)
			{
				string message = string.Format(Strings.Texts.UpdateAlreadyApplied, ActionName, ActionGuid);
				ActionLogger.Warn(message);
			}

			return isApplied;
		}

		private void LogCurrentUpdateAction()
		{
			// Recording is also skipped while the applied-actions table does not exist.
			if (ActionGuid == Guid.Empty || !TableExistCache.Instance.CheckTableExists(Database, SystemTables.UpdateActionsApplied))
			{
				return;
			}

			var manager = new UpdateActionsAppliedManager(Database);
			var record = new UpdateActionsAppliedRecord(ActionGuid, ActionName)
			{
				UpdateComment = ActionComment,
			};

			manager.InsertUpdateAction(record);
		}
	}
}
