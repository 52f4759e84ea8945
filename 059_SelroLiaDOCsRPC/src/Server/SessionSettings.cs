/*
 * Loads process-wide session defaults from the assembly's configuration; the timeout defaults are
 * 10 and 80 minutes, clamped into 3 to 600 minutes. Until InitializeSettings runs, the timeouts
 * are zero and KeepAlive is false.
 */
using System;
using System.Reflection;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.Common.Helpers.Configuration;

namespace SelroLia.DOCs.RPC.Server
{
	public static class SessionSettings
	{
		public static TimeSpan LostTimeout { get; private set; }
		public static TimeSpan IdleTimeout { get; private set; }
		public static bool KeepAlive { get; private set; }

		public static void InitializeSettings(Assembly assembly)
		{
			var settings = new ConfigurationManagerHelper(assembly);

			// For example, a configured value of 1000 becomes 600 minutes and a value of 1 becomes
			// 3 minutes.
			LostTimeout = TimeSpan.FromMinutes(IntHelper.Clamp(settings.GetInt32Setting("SessionLostTimeout", 10), 3, 600));
			IdleTimeout = TimeSpan.FromMinutes(IntHelper.Clamp(settings.GetInt32Setting("SessionIdleTimeout", 80), 3, 600));
			KeepAlive = settings.GetBoolSetting("SessionKeepAlive", true);
		}
	}
}
