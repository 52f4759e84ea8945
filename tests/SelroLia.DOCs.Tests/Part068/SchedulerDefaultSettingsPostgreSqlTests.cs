/*
 * Checks the scheduler default-settings step on a throwaway PostgreSQL database that holds only
 * the two tables the step writes to. The test creates the database and its schema and creates
 * SettingParameterNames and Settings by hand. It then runs AddSchedulerDefaultSettingsAction under
 * a bare action group that owns the connection and joins the two tables to read the result back.
 * The database is dropped in the finally block whatever the outcome.
 */
using System;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.ServerSetup.Actions;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;

namespace SelroLia.DOCs.Tests.Part068
{
	/// <summary>
	/// The create step that stores the default calendar categories: a settings interface name
	/// "CalendarCategories_AllUsersOnly" and one settings row for all users bound to it, whose data
	/// is the CalendarCategories XML.
	/// </summary>
	public class SchedulerDefaultSettingsPostgreSqlTests
	{
		/// <summary>
		/// An action group with no steps of its own. The action is run with it as Parent, and it
		/// holds the connection opened below.
		/// </summary>
		private sealed class SetupRoot : SetupActionGroup
		{
			public SetupRoot() : base("root") { }
		}

		[Fact]
		public void StoresCalendarCategoriesAsAllUsersInterfaceSetting()
		{
			string name = "docs_db068_" + Guid.NewGuid().ToString("N").Substring(0, 12);
			Execute(ServerConnectionString, "CREATE DATABASE " + name);
			try
			{
				string db = ServerConnectionString + ";Database=" + name;
				Execute(db, "CREATE SCHEMA " + PostgreSqlDatabaseGateway.DefaultSchema);
				// PK is a serial column, so each name row gets a generated id.
				// Settings.InterfaceID must match that id for the join below to return a row.
				Execute(db, "CREATE TABLE dbo.\"SettingParameterNames\" (\"PK\" serial PRIMARY KEY, \"Name\" varchar(255), \"Type\" int)");
				Execute(db, "CREATE TABLE dbo.\"Settings\" (\"Guid\" uuid PRIMARY KEY, \"UserID\" int, \"GroupID\" int, \"ObjectID\" int, \"InterfaceID\" int, \"Data\" text)");

				var root = new SetupRoot();
				root.OpenConnection(DatabaseServerType.PostgreSql, "127.0.0.1", name, "postgres", "postgres", 5432);
				try
				{
					new AddSchedulerDefaultSettingsAction { Parent = root }.Run();
				}
				finally
				{
					// The setup connection is closed before the test opens its own Npgsql
					// connection to read the tables.
					root.CloseConnection();
				}

				using (var connection = new NpgsqlConnection(db))
				{
					connection.Open();
					using (var command = new NpgsqlCommand(
						"SELECT n.\"Name\", n.\"Type\", s.\"UserID\", s.\"Data\" FROM dbo.\"Settings\" s JOIN dbo.\"SettingParameterNames\" n ON n.\"PK\" = s.\"InterfaceID\"", connection))
					using (var reader = command.ExecuteReader())
					{
						// The first Read must succeed and the last must fail, so a missing row or
						// a duplicate row fails the test. UserID 0 is the value expected for a
						// setting that applies to all users.
						Assert.True(reader.Read());
						Assert.Equal("CalendarCategories_AllUsersOnly", reader.GetString(0));
						Assert.Equal((int)SettingParameterNameType.Interface, reader.GetInt32(1));
						Assert.Equal(0, reader.GetInt32(2));
						// Only the start of the XML and the presence of one element name are
						// checked, not the whole document.
						Assert.StartsWith("<CalendarCategories><CalendarCategoryDescription", reader.GetString(3));
						Assert.Contains("CalendarReminderSetting", reader.GetString(3));
						Assert.False(reader.Read());
					}
				}
			}
			finally
			{
				// Pools are cleared so that no open connection keeps the database from being
				// dropped.
				NpgsqlConnection.ClearAllPools();
				Execute(ServerConnectionString, "DROP DATABASE IF EXISTS " + name);
			}
		}

	}
}
