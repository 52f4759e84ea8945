/*
 * Base for setup actions that create a database from a DatabaseInfo, a folder and a Drop flag that
 * it keeps for subclasses. It overrides the parameterless Run to raise running, failed and
 * completed events around the subclass's Process.
 */
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseToolkit;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    public abstract class CreateDatabaseAction : SetupAction
    {
        protected CreateDatabaseAction(DatabaseInfo info, string folder, bool drop)
        {
            DatabaseInfo = info;
            Folder = folder;
            Drop = drop;
        }

        protected abstract void Process();

        public override void Run()
        {
            this.OnRunning(new ActionEventArgs(this));

            try
            {
                Process();
            }
            catch
            {
                // OnFailed fires and the exception is rethrown, so OnCompleted below is reached
                // only when Process returns normally.
                OnFailed(new ActionEventArgs(this));
                throw;
            }

            this.OnCompleted(new ActionEventArgs(this));
        }

        public DatabaseInfo DatabaseInfo { get; protected set; }

        public bool Drop { get; private set; }

        public string Folder { get; private set; }

        public override bool Visible => true;
    }
}
