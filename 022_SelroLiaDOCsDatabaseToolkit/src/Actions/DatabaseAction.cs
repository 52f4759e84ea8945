using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	/// <summary>
	/// Base for the toolkit's setup steps (the edition its Actions, Setup and Converters build on):
	/// Run wraps the step in a database session and raises events that also bubble up through Parent.
	/// </summary>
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

			// The command timeout is held at 3600 seconds while the step runs.
			using (new FixValue<int>(Database, "CommandTimeout", 3600))
			using (var session = new DatabaseSession(Database, TransactionName))
			{
				try
				{
					Run(session);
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

		protected virtual void Run(DatabaseSession session)
		{
		}

		protected virtual void OnRunning(ActionEventArgs args)
		{
			Running?.Invoke(args);
			Parent?.OnRunning(args);
		}

		protected virtual void OnCompleted(ActionEventArgs args)
		{
			Completed?.Invoke(args);
			Parent?.OnCompleted(args);
		}

		protected virtual void OnFailed(ActionEventArgs args)
		{
			Failed?.Invoke(args);
			Parent?.OnFailed(args);
		}

		/// <summary>
		/// With no own gateway, the parent's gateway is taken and cached on first access.
		/// </summary>
		public override DatabaseGateway Database
		{
			get
			{
				if (base.Database == null && Parent != null)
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

		public virtual int SelfWeight => 1;

		public virtual int Weight => SelfWeight;

		public virtual string TransactionName => null;

		/// <summary>
		/// Steps with zero weight are hidden by default.
		/// </summary>
		public virtual bool Visible => SelfWeight != 0;
	}
}
