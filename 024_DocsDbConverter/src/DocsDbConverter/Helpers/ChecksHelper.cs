/*
 * Validates loaded settings: it checks both connection descriptions through the base class, then
 * quits with code -20 when either platform is missing from the supported lists in Consts.
 */
using System;

using Autofac;

using ConsoleCommons.Helpers;
using DocsDbConverter.Helpers;

using SelroLia.DOCs.Server.Common;

namespace DocsDbConverter.Helpers
{
	class ChecksHelper : ConsoleCommons.Helpers.ChecksHelper
	{
		/// <summary>
		/// Проверка информации о платформе и подключения к ней
		/// </summary>
		public override void CheckSettings(object settings)
		{
			DbcSettings dbcSettings = settings as DbcSettings;
			if (dbcSettings == null)
			{
				// This also fires when the object is not a DbcSettings, because the "as" cast
				// yields null.
				throw new ArgumentNullException(nameof(settings));
			}

			CheckDatabase(dbcSettings.SourceDatabase);
			CheckDatabase(dbcSettings.DestinationDatabase);
			// Platform support is checked only after both connection checks have passed.
			if (!Consts.SupportedFromPlatforms.Contains(dbcSettings.SourceDatabase.Platform))
			{
				DI.Container.Resolve<AppTerminateHelper>().
					Quit($"В данной версии программы платформа '{dbcSettings.SourceDatabase.Platform}' не поддерживается в качестве исходной базы", -20, true, true);
			}
			if (!Consts.SupportedToPlatforms.Contains(dbcSettings.DestinationDatabase.Platform))
			{
				DI.Container.Resolve<AppTerminateHelper>().
					Quit($"В данной версии программы платформа '{dbcSettings.DestinationDatabase.Platform}' " +
						 "не поддерживается в качестве базы-приёмника", -20, true, true);
			}
		}
	}
}
