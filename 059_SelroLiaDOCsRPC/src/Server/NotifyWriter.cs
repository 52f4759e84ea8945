/*
 * Abstract writer with a parameterless Write and an IsOpened state check.
 */
namespace SelroLia.DOCs.RPC.Server
{
    public abstract class NotifyWriter
    {
        protected NotifyWriter()
        {

        }

        public abstract void Write();
        public abstract bool IsOpened();
    }
}
