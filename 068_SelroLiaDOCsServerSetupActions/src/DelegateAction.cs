/*
 * Runs a parameterless callback under the product thread culture, raising Running and then
 * Completed, or Failed followed by a rethrow. No database session is opened.
 */
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class DelegateAction : SetupAction
	{
		private readonly DelegateActionCallBack _callback;
		private readonly bool _visible = true;

		public DelegateAction(DelegateActionCallBack callback)
		{
			_callback = callback;
			// An unnamed delegate action is hidden.
			_visible = false;
		}

		public DelegateAction(DelegateActionCallBack callback, string name) : base(name)
		{
			// A named action keeps the field's default and stays visible.
			_callback = callback;
		}

		public DelegateAction(DelegateActionCallBack callback, string name, bool visible) : base(name)
		{
			_callback = callback;
			_visible = visible;
		}

		public override void Run()
		{
			OnRunning(new ActionEventArgs(this));
			try
			{
				ProductConfiguration.SetCurrentThreadCulture();
				_callback();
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
