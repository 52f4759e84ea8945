using System;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.ServerSetup.Actions
{
    /// <summary>
    /// The version-14 part of the system-object update steps and the mail-table steps, which
    /// <see cref="AppendActions"/> calls but whose step lists this edition does not carry (the
    /// older edition of the setup factory in DatabaseToolkit holds them). A database old enough to
    /// need them is refused instead of being updated with those steps left out.
    /// </summary>
    internal static partial class ActionsUpdateDatabaseFactorySystemObjects
    {
        private const int FirstVersionWithoutVersion14Steps = 15000;

        private static void AppendUpdateSystemObjectsActionsVersion14(
            SetupConfiguration configuration, SetupActionGroup updateActions)
        {
            ThrowIfNeedsVersion14Steps(configuration.Context.DatabaseVersion);
        }

        private static void AppendUpdateMailTables(int updatedDatabaseVersion, DatabaseServerType databaseServerType, SetupActionGroup updateActions)
        {
            ThrowIfNeedsVersion14Steps(updatedDatabaseVersion);
        }

        private static void ThrowIfNeedsVersion14Steps(int databaseVersion)
        {
            if (databaseVersion < FirstVersionWithoutVersion14Steps)
                throw new NotSupportedException($"Database version {databaseVersion} is older than {FirstVersionWithoutVersion14Steps}: its version-14 and mail-table update steps are not available in this setup.");
        }
    }
}
