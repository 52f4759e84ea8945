/*
 * Runs a callback with the current gateway inside a DatabaseSession, raising Running and then
 * Completed, or Failed followed by a rethrow. It replaces the base Run, so no applied check,
 * timeout change or commit takes place.
 */
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DatabaseDelegateAction : SetupAction
	{
		public delegate void CallBack(DatabaseGateway database);

		private readonly CallBack _callback;
		private readonly bool _visible = true;

		public DatabaseDelegateAction(CallBack callback)
		{
			_callback = callback;
			// The only constructor clears the flag, so this action is never visible.
			_visible = false;
		}

		public override void Run()
		{
			OnRunning(new ActionEventArgs(this));
			try
			{
				using (new DatabaseSession(Database))
				{
					_callback(Database);
				}
			}
			catch
			{
				OnFailed(new ActionEventArgs(this));
				throw;
			}
			OnCompleted(new ActionEventArgs(this));
		}

		public override bool Visible => _visible;
	}
}
