/*
 * Adds two named indexes to reminder system tables during setup, one per method:
 * CX_RemindersObjects on Reminders and CX_RemindersMailItems on RemindersMailItems. Each method
 * first asks the shared table-existence cache whether its table exists and returns without doing
 * anything if it does not. Otherwise it runs an AddIndexAction for that table and index name on
 * the setup group's database.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Provider.SQLite;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using System.Diagnostics.CodeAnalysis;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public static partial class SystemObjectsActionsFactory
	{
		public static partial class Tables
		{
			public static class RemindersMailItems
			{
				#region private constant fields

				private const string _cxRemindersObjectsIndex = "CX_RemindersObjects";
				private const string _cxRemindersMailItemsIndex = "CX_RemindersMailItems";

				#endregion

				#region internal methods

				internal static void CreateRemindersObjectsCx(SetupActionGroup actions)
				{
					var database = actions.Database;

					// A missing Reminders table is not treated as an error; the method simply
					// returns.
					if (!TableExistCache.Instance.CheckTableExists<SystemTables>(database, SystemTables.Reminders))
					{
						return;
					}

					var addIndexAction = new AddIndexAction(SystemTables.Reminders,
						_cxRemindersObjectsIndex)
					{
						Database = database
					};

					addIndexAction.Run();
				}
				#endregion

				/// <summary>
				/// Follows the same check-then-add pattern as the method above, for the
				/// RemindersMailItems table and its own index name.
				/// </summary>
				internal static void CreateRemindersMailItemsCx(SetupActionGroup actions)
				{
					var database = actions.Database;

					if (!TableExistCache.Instance.CheckTableExists<SystemTables>(database, SystemTables.RemindersMailItems))
					{
						return;
					}

					var addIndexAction = new AddIndexAction(SystemTables.RemindersMailItems,
						_cxRemindersMailItemsIndex)
					{
						Database = database
					};

					addIndexAction.Run();
				}
			}
		}
	}
}
