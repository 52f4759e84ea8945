/*
 * Abstract sink that server code writes notifications to, with an open-state check.
 */
namespace SelroLia.DOCs.RPC.Server
{
	public abstract class NotifyWriter<TRequest>
	{
		public abstract void Write(TRequest data);

		public abstract bool IsOpened();

		protected NotifyWriter()
		{
		}
	}
}
