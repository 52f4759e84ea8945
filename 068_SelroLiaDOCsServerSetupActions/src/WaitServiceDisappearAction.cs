/*
 * Raises Running, then on Windows polls until a named service no longer exists, and raises
 * Completed or Failed. It makes at most 15 checks, 5 seconds apart, which is about 75 seconds. If
 * the service is still present, it throws InvalidOperationException carrying the service name. On
 * other platforms it returns at once, and the action is always hidden.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public class WaitServiceDisappearAction : SetupAction
	{
		private readonly string _serviceName;
		private const int _waitNumber = 15;
		private const int _waitInMilliseconds = 5000;

		public WaitServiceDisappearAction(string serviceName)
		{
			_serviceName = serviceName;
		}

		public override void Run()
		{
			OnRunning(new ActionEventArgs(this));
			try
			{
				WaitServiceDisappear();
			}
			catch
			{
				OnFailed(new ActionEventArgs(this));
				throw;
			}
			OnCompleted(new ActionEventArgs(this));
		}

		private void WaitServiceDisappear()
		{
			if(!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				return;
			}

			int i = 0;
			do
			{
				// The check comes before the sleep, so a service that is already gone costs no
				// wait. After the last sleep, one final check decides whether to throw.
				if (!WinServicesHelper.IsServiceExists(_serviceName))
				{
					return;
				}
				i++;
				Thread.Sleep(_waitInMilliseconds);
			}
			while (i < _waitNumber);

			if (WinServicesHelper.IsServiceExists(_serviceName))
			{
				throw new InvalidOperationException(_serviceName);
			}
		}

		public override bool Visible => false;
	}
}
