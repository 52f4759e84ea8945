/*
 * Rebuilds the UK_MailTaskUsers index on the MailTaskUsers system table. It deletes the index and
 * then adds it again under the same name, and both actions run on the setup group's database.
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
			public static class MailTaskUsers
			{
				#region private constant fields

				private const string _ukMailTaskUsersIndex = "UK_MailTaskUsers";

				#endregion

				#region internal methods

				internal static void RebuildUkMailTaskUsers(SetupActionGroup actions)
				{
					var database = actions.Database;

					// The delete action receives the table name as a string, while the add action
					// receives the SystemTables value itself.
					var deleteIndexAction = new DeleteIndexAction(
						SystemTables.MailTaskUsers.EnumToString(),
						_ukMailTaskUsersIndex, true)
					{
						Database = database
					};

					var createIndexAction = new AddIndexAction(
						SystemTables.MailTaskUsers,
						_ukMailTaskUsersIndex)
					{
						Database = database
					};

					// Deletion has to run first because both actions use the same index name.
					deleteIndexAction.Run();
					createIndexAction.Run();
				}
				#endregion
			}
		}
	}
}
