using System;
using System.Linq;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// The Oracle update step of databases older than 17.2.0.13 that rebuilds AccessRightsCache and
	/// xAccessRights keeping their settings. What the step keeps is not known to this edition, so it
	/// refuses the update instead of dropping or rebuilding the tables by guess.
	/// </summary>
	internal static class DatabaseGatewayRemoveTablesWithPreservedSettingsExtension
	{
		public static void RemoveTablesWithPreservedSettings(this DatabaseGateway database, params Enum[] tables)
		{
			if (database == null)
				throw new ArgumentNullException(nameof(database));

			throw new NotSupportedException(
				$"The Oracle update step for tables {string.Join(", ", tables.Select(t => t.ToString()))} is not available in this setup.");
		}
	}
}
