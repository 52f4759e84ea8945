/*
 * Base for actions that create or recreate a database. Derived classes do their work in Process,
 * and Run wraps it with running, failed and completed notifications.
 */
namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
    public abstract class CreateDatabaseAction : SetupAction
    {
        protected abstract void Process();

        protected CreateDatabaseAction(DatabaseInfo info, string folder, bool drop)
        {
            DatabaseInfo = info;
            Folder = folder;
            Drop = drop;
        }

        public override void Run()
        {
            OnRunning(new ActionEventArgs(this));
            try
            {
                Process();
            }
            catch
            {
                OnFailed(new ActionEventArgs(this));
                // The failed notice is raised, then the exception is rethrown unchanged, so
                // OnCompleted fires only when Process returns normally.
                throw;
            }
            OnCompleted(new ActionEventArgs(this));
        }

        public DatabaseInfo DatabaseInfo { get; protected set; }

        public bool Drop { get; private set; }

        public string Folder { get; private set; }

        public override bool Visible => true;
    }
}
