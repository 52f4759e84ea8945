/*
 * Builds the ordered group of setup actions that upgrades an existing database. It throws for
 * platforms other than SQL Server, PostgreSQL and Oracle, and for database versions above
 * 180003000. Update scripts come first, then template actions, then the actions added for any
 * version.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	using System;
	using System.Collections.Generic;

	using Common;
	using Common.Extensions;
	using DatabaseObjects;

	using ServerResources.Strings;

	internal static class ActionsUpdateDatabaseFactory
	{
		private static readonly List<DatabaseServerType> _supportedPlatforms = new List<DatabaseServerType>(new[] { DatabaseServerType.SqlServer, DatabaseServerType.PostgreSql, DatabaseServerType.Oracle });

		public static SetupActionGroup GenerateUpdateDatabaseActions(SetupConfiguration configuration)
		{
			if (!_supportedPlatforms.Contains(configuration.Database.Platform))
			{
				throw new NotSupportedException("Platform: " + configuration.Database.Platform.EnumToString());
			}

			// Checked before any action is built, so a rejected database gets no partial action
			// group.
			if (configuration.Context.DatabaseVersion > 180003000)
			{
				throw new InvalidOperationException(Texts.NewerVersionInstalled);
			}

			SetupActionGroup actions = SystemLogicActionsFactory.CreateUpdateScriptActions(configuration);

			MaintenanceActionsFactory.CreateTemplateActions(actions);

			ActionsUpdateDatabaseFactoryAnyVersion.AppendActions(configuration, actions);

			// At exactly 180003000 the group ends here, and the system-object and
			// post-system-object steps are left out.
			if (configuration.Context.DatabaseVersion == 180003000)
			{
				return actions;
			}

			ActionsUpdateDatabaseFactorySystemObjects.AppendActions(configuration, actions);
			ActionsUpdateDatabaseFactoryPostSystemObjects.AppendActions(configuration, actions);

			return actions;
		}
	}
}
