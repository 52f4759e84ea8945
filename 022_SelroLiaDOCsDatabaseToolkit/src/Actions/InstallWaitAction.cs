/*
 * Waits for a named Windows service to disappear. It checks up to 15 times, sleeping 5 seconds
 * after each check that still finds the service, so it waits at most about 75 seconds. If the
 * service still exists after the last sleep, the action returns without raising an error. The
 * action is always hidden.
 */
using System;
using System.Threading;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.DatabaseToolkit.Actions
{
	public class InstallWaitAction : SetupAction
	{
		private string _serviceName;
		private int _waitNumber;
		private int _waitInMilliseconds;

		public InstallWaitAction( string serviceName )
		{
			this._serviceName = serviceName;
			this._waitNumber = 15;
			this._waitInMilliseconds = 5 * 1000;
		}

		public override void Run()
		{
			OnRunning( new ActionEventArgs( this ) );

			try
			{
				WaitService();
			}
			catch ( Exception )
			{
				OnFailed( new ActionEventArgs( this ) );
				throw;
			}

			OnCompleted( new ActionEventArgs( this ) );
		}

		private void WaitService()
		{
			int attemptNumber = 0;

			do
			{
				if (!WinServicesHelper.IsServiceExists(_serviceName))
				{
					return;
				}
				else
				{
					attemptNumber++;
					Thread.Sleep(_waitInMilliseconds);
				}
			} while ( attemptNumber < _waitNumber );
		}

		public override bool Visible => false;
	}
}
