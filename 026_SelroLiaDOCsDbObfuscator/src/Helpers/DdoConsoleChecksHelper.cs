/*
 * Validates the loaded settings before Program connects to a database. The object must be
 * DdoSettings, DdoDatabaseName must not be blank, the shared database checks must pass, and the
 * platform must be in Consts.SupportedPlatforms.
 */
using Autofac;
using ConsoleCommons.Helpers;
using SelroLia.DOCs.DbObfuscator.Properties;
using NLog;
using System;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.DbObfuscatorCore;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.DbObfuscator.Helpers
{
	// Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
	using Resources = SelroLia.DOCs.DbObfuscator.Properties.Resources;

	internal class DdoConsoleChecksHelper : ChecksHelper
	{
		public override void CheckSettings(object settings)
		{
			var log = DI.Container.Resolve<ILogger>();

			var ddoConfiguration = settings as DdoSettings;
			if (ddoConfiguration == null)
			{
				log.Error($"! {Resources.NotDdoSettingsType}");
				// The as-cast yields null for both a null argument and an object of another type,
				// so both end here.
				throw new ArgumentNullException(nameof(settings));
			}

			if (String.IsNullOrWhiteSpace(ddoConfiguration.DdoDatabaseName))
			{
				log.Error($"! {Resources.DdoDatabaseNameNotSet}");
				throw new ArgumentNullException(nameof(ddoConfiguration.DdoDatabaseName));
			}

			ConsoleCommons.Helpers.ChecksHelper.CheckDatabase(ddoConfiguration.Database);

			if (!Consts.SupportedPlatforms.Contains(ddoConfiguration.Database.Platform))
			{
				// An unsupported platform does not throw; the app quits with -20, the same code
				// Program uses for PlatformNotSupportedException.
				DI.Container.Resolve<AppTerminateHelper>().Quit($"{Resources.PlatformNotSupportedInCurrentApp} '{ddoConfiguration.Database.Platform}'", -20, true, true);
			}
		}
	}
}
