/*
 * Creates one nonclustered, non-unique index on the Users table through IndexesEngine.CreateIndex,
 * named from the partial name OptA5 and keyed on Login, then IsPrototype.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Extensions;
using SelroLia.DOCs.Database.Provider.SQLite;
using SelroLia.DOCs.Database.Structure.TableModel;
using SelroLia.DOCs.DatabaseObjects;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SelroLia.DOCs.ServerSetup.Actions
{
	public static partial class SystemObjectsActionsFactory
	{
		public static partial class Tables
		{
			public static class Users
			{
				#region private fields

				private const string _usersTable = "Users";

				/// <summary>
				/// FullName is a plain string rather than a nameof on SystemFields. It is still
				/// checked for existence like the key columns, and if it is absent, no index is
				/// created.
				/// </summary>
				private const string _fullNameField = "FullName";

				private const string _optA5Index = "OptA5";

				#endregion

				#region internal methods

				internal static void CreateOptA5Index(SetupActionGroup actions)
				{
					Tables.IndexesEngine.CreateIndex(actions, _usersTable, _optA5Index, false, false,
						new List<string>
						{
							nameof(SystemFields.Login),
							nameof(SystemFields.IsPrototype)
						},
						new List<string>
						{
							_fullNameField
						});
				}
				#endregion
			}
		}
	}
}
