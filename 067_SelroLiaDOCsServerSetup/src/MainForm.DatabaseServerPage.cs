/*
 * Connects the database server page to a database: it checks the entered connection data, builds a
 * platform-specific DatabaseInfo for SQL Server, Oracle or PostgreSQL, and switches the page
 * layout and defaults when the platform changes. DatabaseInfo is shared page state; each create
 * disposes the previous instance before replacing it. AfterShow tries to connect and asks the user
 * whether to retry, ignore or abort. Home path and port choices come from the MainForm combo
 * boxes, and SetServerHomePaths refills those lists from the installations it finds.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.ServerSetup.Properties;
using SelroLia.DOCs.DatabaseToolkit;

using DevExpress.XtraEditors;

namespace SelroLia.DOCs.ServerSetup
{
    using Resources = SelroLia.DOCs.ServerSetup.Properties.Resources;

	public sealed partial class MainForm
	{
		#region Класс DatabaseServerPage

		private partial class DatabaseServerPage : SetupWizardPage
		{
			#region Методы

			/// <summary>
			/// A failed login ends with a plain error box and returns false. For other errors,
			/// Retry runs the loop again, Ignore leaves the page with true, and Abort returns
			/// false.
			/// </summary>
			public override Boolean AfterShow()
			{
				while (true)
				{
					try
					{
						// An existing connection object is disposed and rebuilt from the page
						// parameters before the check below.
						if (DatabaseInfo != null)
						{
							DatabaseInfo.Dispose();
							DatabaseInfo = null;

							UpdateDatabaseInfo();
						}

						// false makes the SQL Server and Oracle builders pass no database name,
						// and PostgreSQL use its default database.
						CreateDatabaseInfo(false);

						SetupLogger.NLog.Info("Database server details: {serverDetails}", DatabaseInfo?.ServerDetails);
					}
					catch (Exception exception)
					{
						SetupLogger.NLog.Error(exception);

						String innerMessage = exception.InnerException?.Message;
						Boolean isLoginFailedException = DatabaseExceptionHelper.IsLoginFailedException(exception);

						// The inner exception message, when present, is added in parentheses after
						// the outer one.
						String message = Resources.ErrorConnectToServer + exception.Message + (String.IsNullOrEmpty(innerMessage) ? "" : " (" + innerMessage + ")");

						if (isLoginFailedException)
						{
							XtraMessageBox.Show(MainForm, message, MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);

							return false;
						}

						DialogResult dialogResult = XtraMessageBox.Show(MainForm, message, MainForm.Text, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);

						if (dialogResult == DialogResult.Abort)
							return false;
                    
						if (dialogResult == DialogResult.Ignore)
							break;

						continue;
					}

					break;
				}

				return true;
			}

			/// <summary>
			/// With no DatabaseInfo, one is created from the page fields. Otherwise parameters are
			/// read again from the database, and the home path (and, for PostgreSQL, the port) from
			/// the page controls are written onto it. SQL Server needs no extra step.
			/// </summary>
			internal void UpdateDatabaseInfo()
			{
				if (DatabaseInfo == null)
				{
					CreateDatabaseInfo(true);
				}
				else
				{
					DatabaseInfo.ReadParametersFromDB();

					switch (Platform)
					{
						case DatabaseServerType.Oracle:
						{
							OracleDatabaseInfo oracleDatabaseInfo = (OracleDatabaseInfo)DatabaseInfo;
							OracleClientHome halHome = MainForm._dbServerHomePathEdit.SelectedItem as OracleClientHome;
							oracleDatabaseInfo.ServerHomePath = halHome != null ? halHome.PathHome : String.Empty;
						}
							break;
						case DatabaseServerType.PostgreSql:
						{
							PostgreSqlDatabaseInfo postgreSqlDatabaseInfo = (PostgreSqlDatabaseInfo)DatabaseInfo;
							if(MainForm._dbServerHomePathEdit.SelectedItem is PostgreSqlServerItem postgreSqlServerItem)
								postgreSqlDatabaseInfo.ServerHomePath = postgreSqlServerItem.Path;
							else
								postgreSqlDatabaseInfo.ServerHomePath = String.Empty;

							// Port text is converted with 5432 passed as the default.
							postgreSqlDatabaseInfo.Port = MainForm._dsServerPortEdit.Text.Convert(5432);
						}
							break;
					}
				}
			}

			internal void CreateDatabaseInfo(Boolean usePageParameters)
			{
				// Disposing first means a failed check below leaves DatabaseInfo null rather than
				// holding stale connection data.
				if (DatabaseInfo != null)
				{
					DatabaseInfo.Dispose();
					DatabaseInfo = null;
				}

				// If the check reports an error message, nothing is created.
				if (MainForm.CheckErrorMessageNotEmpty(MainForm._pages.DatabaseServer.GetDatabaseInfoParametersErrorMessage(), true))
					return;

				switch (Platform)
				{
					case DatabaseServerType.SqlServer:
						CreateDatabaseInfoSqlServer(usePageParameters);
						break;
					case DatabaseServerType.Oracle:
						CreateDatabaseInfoOracle(usePageParameters);
						break;
					case DatabaseServerType.PostgreSql:
						CreateDatabaseInfoPostgreSql(usePageParameters);
						break;
					default:
						throw new NotSupportedException($"Platform = {Platform}");
				}
			}

			internal String GetDatabaseInfoParametersErrorMessage()
			{
				String result = String.Empty;
				// Each later check overwrites the earlier result, so only the last failing check's
				// message is returned. Empty server wins over empty user, then over empty
				// password. The three credential checks are skipped when Windows authentication is
				// used.
				if (String.IsNullOrWhiteSpace(MainForm._pages.DatabaseServer.Platform != DatabaseServerType.Oracle ? MainForm._pages.Database.Password : MainForm._pages.DatabaseServer.Password) && !UseWindowsIdentity)
					result = Resources.EmptyDatabasePassword;
				if (String.IsNullOrWhiteSpace(MainForm._pages.DatabaseServer.Password) && !UseWindowsIdentity)
					result = Resources.EmptyPassword;
				if (String.IsNullOrWhiteSpace(MainForm._pages.DatabaseServer.User) && !UseWindowsIdentity)
					result = Resources.EmptyUser;
				if (String.IsNullOrWhiteSpace(MainForm._pages.DatabaseServer.Server))
					result = Resources.EmptyServer;
			
				return result;
			}

			private void CreateDatabaseInfoSqlServer(Boolean usePageParameters)
			{
				MainForm.Settings.Database.ServerHomePath = String.Empty;
				// A database name is passed when page parameters are requested, when a registry
				// key is set, or when the setup product name contains "Debug"; otherwise it is
				// null.
				String database = usePageParameters || !String.IsNullOrEmpty(MainForm._registryKey) || MainForm._setupProductName.Contains("Debug") ? MainForm._pages.Database.Database : null;
				DatabaseInfo = new SqlDatabaseInfo(Server, User, Password, database, 10);
			}

			private void CreateDatabaseInfoOracle(Boolean usePageParameters)
			{
				// The Oracle home list is searched only when page parameters are used and the list
				// is still empty, so a user's earlier choice is kept.
				if (usePageParameters && MainForm._dbServerHomePathEdit.Properties.Items.Count == 0)
				{
					List<OracleClientHome> halHomes = OracleHomesFinder.FindOracleHomes(true);
					SetServerHomePaths(halHomes);
				}
				
				// With no Oracle home selected, an empty path is stored in the settings and on the
				// connection object.
				String serverHomePath = (MainForm._dbServerHomePathEdit.SelectedItem as OracleClientHome)?.PathHome ?? String.Empty;
				MainForm.Settings.Database.ServerHomePath = serverHomePath;

				String database = usePageParameters ? MainForm._pages.Database.Database : null;
				String systemPassword = usePageParameters ? MainForm._pages.Database.Password : null;
				DatabaseInfo = new OracleDatabaseInfo(Server, User, Password, database, systemPassword, 600) { ServerHomePath = serverHomePath };
			}

			private void CreateDatabaseInfoPostgreSql(Boolean usePageParameters)
			{
				if (usePageParameters && MainForm._dbServerHomePathEdit.Properties.Items.Count == 0)
				{
					List<PostgreSqlServerItem> halHomes = PostgrePathHelper.FindPostgreSqls();
					SetServerHomePaths(halHomes);
				}

				String serverHomePath = (MainForm._dbServerHomePathEdit.SelectedItem as PostgreSqlServerItem)?.Path ?? String.Empty;
				MainForm.Settings.Database.ServerHomePath = serverHomePath;

				// Without page parameters the connection targets PostgreSQL's default database
				// rather than the one entered on the database page.
				String database = usePageParameters ? MainForm._pages.Database.Database : PostgreSqlDatabaseInfo.PostgreDefaultDatabase;
				Int32 port = MainForm._dsServerPortEdit.Text.Convert(5432);

				DatabaseInfo = new PostgreSqlDatabaseInfo(Server, User, Password, database, port, 600) { ServerHomePath = serverHomePath };
			}
		
			/// <summary>
			/// Each platform branch resets server, user and password to that platform's defaults,
			/// clears the server list and marks it as not yet filled, then shows or hides the port
			/// and home path controls.
			/// </summary>
			internal void OnPlatformChanged()
			{
				switch (Platform)
				{
					case DatabaseServerType.SqlServer:
						OnPlatformChangedToSqlServer();
						break;
					case DatabaseServerType.PostgreSql:
						OnPlatformChangedToPostgreSql();
						break;
					case DatabaseServerType.Oracle:
						OnPlatformChangedToOracle();
						break;
					default:
						throw new NotSupportedException(Platform.EnumToString());
				}
			}

			private void OnPlatformChangedToSqlServer()
			{
				Server = "localhost";
				MainForm._dsSqlLoginType.Visible = true;
				UseWindowsIdentity = true;
				User = "sa";
				Password = String.Empty;

				MainForm._dsServerSelect.Width = MainForm._dsPlatformSelect.Width;
				MainForm._dsServerPortEdit.Visible = false;
				MainForm._dsServerPortLabel.Visible = false;
				MainForm._dbPostgreLabel.Visible = false;
				MainForm._dbServerHomePathEdit.Visible = false;

				MainForm._dsServerSelect.Properties.Items.Clear();
				MainForm._serversFiled = false;
			}

			private void OnPlatformChangedToPostgreSql()
			{
				Server = "localhost";
				MainForm._dsSqlLoginType.Visible = false;
				UseWindowsIdentity = false;
				User = "postgres";
				Password = String.Empty;

				MainForm._dsServerSelect.Properties.Items.Clear();
				MainForm._serversFiled = false;

				// The server box is narrowed to end 6 pixels before the port label, making room
				// for the port field beside it.
				MainForm._dsServerSelect.Width = MainForm._dsServerPortLabel.Location.X - MainForm._dsServerSelect.Location.X - 6;
				MainForm._dsServerPortEdit.Visible = true;
				MainForm._dsServerPortLabel.Visible = true;

				var groupPostgreSqlItemsByPort = PostgrePathHelper.FindPostgreSqls();
			
				// Ports of the found PostgreSQL installations, sorted ascending; with none found
				// the list is just 5432.
				var foundPorts = groupPostgreSqlItemsByPort.Select(server => server.ServicePort).DefaultIfEmpty(5432).Select(port => port).OrderBy(port => port).ToList();

				if(MainForm._dsServerPortEdit.Properties.Items.Count > 0)
				{
					// Ports already in the box, when valid (1 to 65535) and not found again, are
					// put at the front. Example: found 5433 and 5432 with 5440 already listed
					// gives 5440, 5432, 5433.
					foreach (Int32 port in MainForm._dsServerPortEdit.Properties.Items)
					{
						if (port > 0 && port <= 65535 && !foundPorts.Contains(port))
							foundPorts.Insert(0, port);
					}
				}

				SetServerHomePaths(groupPostgreSqlItemsByPort);

				MainForm._dsServerPortEdit.Properties.Items.Clear();
				MainForm._dsServerPortEdit.Properties.Items.AddRange(foundPorts);
				// The first port is selected. The loop below then moves the selection to the
				// configured database port when it is in the list.
				MainForm._dsServerPortEdit.SelectedIndex = 0;

				foreach (Object item in MainForm._dsServerPortEdit.Properties.Items)
				{
					if (Convert.ToInt32(item) == ServerConfig.DatabasePort)
					{
						MainForm._dsServerPortEdit.SelectedItem = item;
						break;
					}
				}

				// Lets the form react to the newly selected port.
				MainForm.DatabaseServerPortChanged();

				MainForm._dbPostgreLabel.Visible = true;
				MainForm._dbServerHomePathEdit.Visible = true;
			}

			private void OnPlatformChangedToOracle()
			{
				Server = "localhost:1521/orcl.corp.example";
				MainForm._dsSqlLoginType.Visible = false;
				UseWindowsIdentity = false;
				User = "SYSTEM";
				Password = String.Empty;

				MainForm._dsServerSelect.Properties.Items.Clear();
				MainForm._serversFiled = false;

				List<OracleClientHome> halHomes = OracleHomesFinder.FindOracleHomes(true);
				SetServerHomePaths(halHomes);

				MainForm._dsServerSelect.Width = MainForm._dsPlatformSelect.Width;
				MainForm._dsServerPortEdit.Visible = false;
				MainForm._dsServerPortLabel.Visible = false;
				MainForm._dbPostgreLabel.Visible = true;
				MainForm._dbServerHomePathEdit.Visible = true;
			}

			/// <summary>
			/// Clears the selection text as well as the items. The first entry is selected when any
			/// were found, so an empty list leaves nothing selected.
			/// </summary>
			private void SetServerHomePaths(System.Collections.ICollection homePaths)
			{
				MainForm._dbServerHomePathEdit.Properties.Items.Clear();
				MainForm._dbServerHomePathEdit.ResetText();

				MainForm._dbServerHomePathEdit.Properties.Items.AddRange(homePaths);
				
				if(MainForm._dbServerHomePathEdit.Properties.Items.Count > 0)
					MainForm._dbServerHomePathEdit.SelectedIndex = 0;
			}
			#endregion
		}
		#endregion
	}
}
