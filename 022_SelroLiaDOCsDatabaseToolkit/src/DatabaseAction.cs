/*
 * Base for toolkit actions that run against a database and report progress through events. Run
 * sets the thread culture, raises Running, raises the command timeout and opens a session named by
 * TransactionName. It then lets the subclass work in Run(session) and either commits or raises
 * Failed and rethrows. Actions form a tree through Parent: events bubble up to every ancestor, and
 * the database gateway is taken from the nearest ancestor that has one.
 */
using System;
using System.Data.Common;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public delegate void ActionCompletedEventHandler(ActionEventArgs args);
	public delegate void ActionFailedEventHandler(ActionEventArgs args);
	public delegate void RunningActionEventHandler(ActionEventArgs args);

	/// <summary>
	/// Carries the action that raised an event, plus optional messages and progress counts.
	/// </summary>
	public class ActionEventArgs : EventArgs
	{
		public ActionEventArgs(DatabaseAction action)
		{
			Action = action;
		}

		public DatabaseAction Action { get; private set; }
		public string[] Messages { get; set; }
		public int Counter { get; set; }
		public int TotalCount { get; set; }
	}

	public abstract class DatabaseAction : QueryCreator
	{
		public event RunningActionEventHandler Running;
		public event ActionCompletedEventHandler Completed;
		public event ActionFailedEventHandler Failed;

		protected DatabaseAction() : base(null)
		{
			DefaultSession = new ClientSessionData(1, 0, 0, null);
		}

		public virtual void Run()
		{
			ProductConfiguration.SetCurrentThreadCulture();

			OnRunning(new ActionEventArgs(this));

			// CommandTimeout is set to 3600 for the scope of this using block, which covers the
			// session and all of the subclass work.
			using (new FixValue<int>(Database, "CommandTimeout", 3600))
			{
				using (var session = new DatabaseSession(Database, TransactionName))
				{
					try
					{
						Run(session);
						// Commit runs only after Run(session) returns. On any exception the
						// session is disposed without it, and Failed fires before the exception is
						// rethrown.
						session.Commit();
						OnCompleted(new ActionEventArgs(this));
					}
					catch
					{
						OnFailed(new ActionEventArgs(this));
						throw;
					}
				}
			}
		}

		protected virtual void Run(DatabaseSession session)
		{
		}

		protected virtual void OnRunning(ActionEventArgs args)
		{
			// The action's own handlers fire first, then the parent's OnRunning, so the root of
			// the tree receives events from every descendant.
			if (Running != null)
				Running(args);
            if (Parent != null)
                Parent.OnRunning(args);
		}
		protected virtual void OnCompleted(ActionEventArgs args)
		{
			if (Completed != null)
				Completed(args);
            if (Parent != null)
                Parent.OnCompleted(args);
        }

		protected virtual void OnFailed(ActionEventArgs args)
		{
			if (Failed != null)
				Failed(args);
            if (Parent != null)
                Parent.OnFailed(args);
        }

		public override DatabaseGateway Database
		{
			get
			{
				// The first read on an action without its own gateway copies the parent's gateway
				// into base.Database, so later reads no longer consult the parent.
				if (base.Database != null)
					return base.Database;

				if (Parent != null)
					base.Database = Parent.Database;

				return base.Database;
			}
			set { base.Database = value; }
		}

		public void OpenConnection(DatabaseServerType platform, string server, string database, string user, string password, int port)
		{
			Database = DatabaseGateway.Create(platform, server, user, password, database, port);
		}

		public void CloseConnection()
		{
			if (Database != null)
			{
				Database.Dispose();
				Database = null;
			}
		}

		public virtual ClientSessionData DefaultSession { get; private set; }

		public virtual DatabaseAction Parent { get; set; }
		public virtual int SelfWeight { get { return 1; } }
		/// <summary>
		/// Weight defaults to SelfWeight, and an action whose SelfWeight is 0 is also not Visible.
		/// </summary>
		public virtual int Weight { get { return SelfWeight; } }

		public virtual string TransactionName { get { return null; } }
		public virtual bool Visible { get { return SelfWeight != 0; } }
	}
}
