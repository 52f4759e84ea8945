/*
 * Turns a callback into a setup action. Run raises Running, sets the product thread culture, and
 * invokes the callback. If the callback throws, Failed is raised and the exception is rethrown, so
 * Completed is never raised. The action is visible unless the three-argument constructor is given
 * false.
 */
using System;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class DelegateAction : SetupAction
	{
		private readonly DelegateActionCallBack _callback;
		private readonly bool _visible = true;

		public DelegateAction( DelegateActionCallBack callback, string name ) : base( name )
		{
			this._callback = callback;
		}

		public DelegateAction( DelegateActionCallBack callback, string name, bool visible ) : base( name )
		{
			this._callback = callback;
			this._visible = visible;
		}

		public override void Run()
		{
			OnRunning( new ActionEventArgs( this ) );

			try
			{
				Common.ProductConfiguration.SetCurrentThreadCulture();
				_callback.Invoke();
			}
			catch ( Exception )
			{
				OnFailed( new ActionEventArgs( this ) );
				throw;
			}

			OnCompleted( new ActionEventArgs( this ) );
		}

		public override bool Visible => _visible;
	}
}
