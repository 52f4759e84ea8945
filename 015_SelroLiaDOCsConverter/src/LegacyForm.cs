/*
 * Runs a multi-page wizard that imports reference data, documents and files from an older source
 * database on SQL Server into a destination database. The page-changing handler checks connections
 * and versions and the user's reference choices, then builds extra comparison pages for each
 * selected reference group on the fly. On entering the process page, CreateActions turns every
 * checkbox and list into an ordered SetupActionGroup, and Process runs that group on a worker
 * thread. The worker reports back through Invoke-based setters and the actions_* event handlers.
 * Pausing and cancelling are shared between the threads through _paused, _canceled and
 * _cancelEvent. Connection and option values persist in the current user's registry between runs,
 * and a database backup taken at the start is restored automatically if the run throws.
 */
using System;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Microsoft.Win32;
using System.Threading;
using System.Windows.Forms;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraWizard;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Converter;
using SelroLia.DOCs.ServerSetup;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Server.Common.Validators;

namespace SelroLia.DOCs.Converter
{
	/// <summary>
	/// The wizard steps through server, source, options, references, optional archive,
	/// list-conversion, file-server and archivator pages, then process and completion; many of
	/// these steps are decided at runtime rather than by the designer order alone.
	/// </summary>
	public class LegacyForm : XtraForm
	{
		/// <summary>
		/// Set once the source server combo list has been filled from the network scan, so the slow
		/// lookup runs only once per form.
		/// </summary>
		private bool _sourceServersFiled = false;
		private bool _destinationServersFiled = false;
		/// <summary>
		/// Cleared whenever the source server changes or its list is opened, so the database list
		/// is queried again for the new server.
		/// </summary>
		private bool _sourceDatabasesFiled = false;
		private bool _destinationDatabasesFiled = false;
		/// <summary>
		/// Set by Finished or by a completed restore; FormClosing and FinishClick refuse to close
		/// while it is false during a run.
		/// </summary>
		private bool _finished = false;
		/// <summary>
		/// Read by the worker in TestCanceled; once true, the next action step throws and the run
		/// ends through the error path.
		/// </summary>
		private bool _canceled = false;
		/// <summary>
		/// Set by the UI thread while it asks the user about cancelling; the worker spins in
		/// TestCanceled until it is cleared.
		/// </summary>
		private bool _paused = false;
		/// <summary>
		/// Set just before the worker thread starts; FormClosing only blocks closing after this
		/// point.
		/// </summary>
		private bool _started = false;
		/// <summary>
		/// Running total of SelfWeight for all completed actions; the base for both the progress
		/// bar and per-step interpolation.
		/// </summary>
		private int _position;
		/// <summary>
		/// Cached credentials kept in sync by the login radio group and text edits; empty strings
		/// mean the integrated Windows account is used.
		/// </summary>
		private string _destinationLogin;
		private string _destinationPassword;
		private string _sourceLogin;
		private string _sourcePassword;
		private bool _importDocuments;
		private bool _importDrafts;
		/// <summary>
		/// Signalled by the worker inside TestCanceled to tell the UI thread that the run has
		/// actually stopped at a safe point.
		/// </summary>
		private ManualResetEvent _cancelEvent = new ManualResetEvent(false);
		/// <summary>
		/// Filled when the references page is entered; it is the single list of old references
		/// whose import flags drive every later step.
		/// </summary>
		public ImportedRefrenceList _refrenceList;
		/// <summary>
		/// Loaded on entering the file-server page; stays null if that page is never shown, which
		/// SaveLists and CreateActions must tolerate.
		/// </summary>
		public PreviousVersionFileServers _fileServers;
		public PreviousVersionArchivators _archivators;
		/// <summary>
		/// Rebuilt every time PrepareSelectArchivePage runs, so it always reflects the current
		/// source and destination settings.
		/// </summary>
		LegacySelectArchives legacySelectArchives;
        /// <summary>
        /// Created empty only when documents are imported and handed to
        /// PrepareImportRefrenceObjects in CreateActions.
        /// </summary>
        List<int> listDocIds;
        /// <summary>
        /// Path and database name are filled in CreateActions; a non-empty Name after a failed run
        /// is what allows the automatic restore.
        /// </summary>
        private DatabaseToolkit.BackupParameters _backup;
        /// <summary>
        /// Key of the documents base reference returned by LoadFromServer; zero means the source
        /// gave none, and PutDocToRefList then will not add a documents row.
        /// </summary>
        int _idDocBase;
        /// <summary>
        /// Группы-справочники
        /// </summary>
        private List<LegacyGroups.LegacyGroupCaption> _groupCaptions = new List<LegacyGroups.LegacyGroupCaption>();

        /// <summary>
        /// Конструктор
        /// </summary>
        public LegacyForm()
        {
            // The static default command timeout is changed for every gateway created after this
            // point, not just the ones owned by this form.
            InitializeComponent();
            _backup = new DatabaseToolkit.BackupParameters();
            DatabaseGateway.DefaultCommandTimeout = 0;
        }

        #region Settings

        /// <summary>
        /// Reads a registry value as text, falling back to the default when the value does not
        /// exist.
        /// </summary>
        string GetValue(RegistryKey settingsKey, string name, string defaultValue)
		{
			object value = settingsKey.GetValue(name);
			if (value != null)
			{
				return value.ToString();
			}

			return defaultValue;
		}

		/// <summary>
		/// Boolean flags are written by SaveSettings as objects, which the registry stores as
		/// "True"/"False" text; Convert.ToBoolean parses either that text or a stored number.
		/// </summary>
		bool GetValue(RegistryKey settingsKey, string name, bool defaultValue)
		{
			object value = settingsKey.GetValue(name);

			if (value != null)
			{
				return Convert.ToBoolean(value);
			}

			return defaultValue;
		}

		/// <summary>
		/// Restores the last session's choices from the current user's registry key; when the key
		/// is missing, the designer defaults stay as they are.
		/// </summary>
		void LoadSettings()
		{
			// OpenSubKey returns null rather than throwing when the key has never been created,
			// which the next check relies on.
			using (RegistryKey settingsKey = Registry.CurrentUser.OpenSubKey(ProductConfiguration.RegistryKey + @"\ServerSetup"))
			{
				if (settingsKey == null)
				{
					return;
				} 

				object value = settingsKey.GetValue("Platform");

				if (value != null)
				{
					// The platform is stored as its enum name and parsed case-insensitively; the
					// enum's integer value is used as the combo index, so the combo items must
					// stay in enum order.
					cbPlatform.SelectedIndex = (int)Enum.Parse(typeof(DatabaseServerType), value.ToString(), true);
				}

				// With SQL Server selected, the second platform entry is removed from the combo so
				// it cannot be chosen.
				if (cbPlatform.SelectedIndex == (int)DatabaseServerType.SqlServer)
				{
					cbPlatform.Properties.Items.RemoveAt(1);
				}
				cbServer.Text = GetValue(settingsKey, "Server", cbServer.Text);
				cbDatabase.Text = GetValue(settingsKey, "NewBase", cbDatabase.Text);
				_destinationLogin = GetValue(settingsKey, "Login", teUser.Text);
				value = settingsKey.GetValue("Authentication");
				// Older settings may lack this value; then the mode is inferred from the saved
				// login, e.g. login "sa" gives 1 (server account) and an empty login gives 0
				// (Windows account).
				if (value == null)
				{
					value = _destinationLogin.Length != 0 ? 1 : 0;
				}

				rbLogin.SelectedIndex = (Convert.ToInt32(value));

				if (!String.IsNullOrEmpty(_destinationLogin))
				{
					teUser.Text = _destinationLogin;
				}

                beDatabasePath.Text = GetValue(settingsKey, "BasePath", "").ToString();
                cbSourceDatabase.Text = GetValue(settingsKey, "SourceDatabase", cbSourceDatabase.Text);
                cbSourceServer.Text = GetValue(settingsKey, "SourceServer", cbServer.Text);
                _sourceLogin = GetValue(settingsKey, "Sourcelogin", teUser.Text);
                // The bool overload is used here, so value holds true or false; Convert.ToInt32
                // turns that into radio index 1 or 0, and the default mirrors the destination's
                // mode.
                value = GetValue(settingsKey, "SourceAuthentication", rbLogin.SelectedIndex != 0);
                if (value == null)
                {
                    value = _sourceLogin.Length != 0 ? 1 : 0;
                }

                rbSourceLogin.SelectedIndex = (Convert.ToInt32(value));

                if (!String.IsNullOrEmpty(_sourceLogin))
                {
                    teSourceUser.Text = _sourceLogin;
                }


                // Rebuilds the cached credentials from the final control state, so Windows-account
                // mode (index 0) gives empty login and password whatever the text boxes hold.
                _sourceLogin = rbSourceLogin.SelectedIndex == 0 ? String.Empty : teSourceUser.Text;
                _sourcePassword = rbSourceLogin.SelectedIndex == 0 ? String.Empty : teSourcePassword.Text;
                _destinationLogin = rbLogin.SelectedIndex == 0 ? String.Empty : teUser.Text;
                _destinationPassword = rbLogin.SelectedIndex == 0 ? String.Empty : tePassword.Text;
                chExtractLinks.Checked = GetValue(settingsKey, "ExtractLinks", chExtractLinks.Checked);
                chConvertToVarchar.Checked = GetValue(settingsKey, "ConvertToVarchar", chConvertToVarchar.Checked);
                chImportRefrenceAccess.Checked = GetValue(settingsKey, "ImportRefrenceAccess", chImportRefrenceAccess.Checked);
                chImportObjectAccess.Checked = GetValue(settingsKey, "ImportObjectAccess", chImportObjectAccess.Checked);
                chTablesNameLeave.Checked = GetValue(settingsKey, "TablesNameLeave", chTablesNameLeave.Checked);
                chFieldNameLeave.Checked = GetValue(settingsKey, "FieldNameLeave", chFieldNameLeave.Checked);
                chFileAccess.Checked = GetValue(settingsKey, "FileAccess", chFileAccess.Checked);
                chExtractfiles.Checked = GetValue(settingsKey, "Extractfiles", chExtractfiles.Checked);
                chConvertToLists.Checked = GetValue(settingsKey, "ConvertTolist", chConvertToLists.Checked);
                chBackupDatabase.Checked = GetValue(settingsKey, "BackupDatabase", chBackupDatabase.Checked);
                cbCheckNomenclatureClasses.Checked = GetValue(settingsKey, "CheckNomenclatureClasses", cbCheckNomenclatureClasses.Checked);
                cbCheckNotUniquieObjects.Checked = GetValue(settingsKey, "CheckNotUniquieObjects", cbCheckNomenclatureClasses.Checked);
                cbImportArcivesSeparate.Checked = GetValue(settingsKey, "ImportArcivesSeparate", cbImportArcivesSeparate.Checked);
                chkDocImport.Checked = GetValue(settingsKey, "CheckDocumentImport", chkDocImport.Checked);
            }
		}

		/// <summary>
		/// Writes every connection field and option back; CreateSubKey opens the key or creates it
		/// on first use. It is called from SelectedPageChanged just before the run starts.
		/// </summary>
		void SaveSettings()
		{
			using (RegistryKey settingsKey = Registry.CurrentUser.CreateSubKey(ProductConfiguration.RegistryKey + @"\ServerSetup"))
			{
				settingsKey.SetValue("Platform", ((DatabaseServerType)cbPlatform.SelectedIndex).ToString());
				settingsKey.SetValue("Server", cbServer.Text);
				settingsKey.SetValue("NewBase", cbDatabase.Text);
				// Null logins are stored as empty strings so that LoadSettings can later use
				// Length on them.
				settingsKey.SetValue("Login", String.IsNullOrEmpty(_destinationLogin) ? String.Empty : _destinationLogin);
				settingsKey.SetValue("Authentication", rbLogin.SelectedIndex);
				settingsKey.SetValue("BasePath", beDatabasePath.Text);
				settingsKey.SetValue("SourceDatabase", cbSourceDatabase.Text);
				settingsKey.SetValue("SourceServer", cbSourceServer.Text);
				settingsKey.SetValue("Sourcelogin", String.IsNullOrEmpty(_sourceLogin) ? String.Empty : _sourceLogin);
				settingsKey.SetValue("SourceAuthentication", rbSourceLogin.SelectedIndex);
                settingsKey.SetValue("ExtractLinks", chExtractLinks.Checked);
                settingsKey.SetValue("ConvertToVarchar", chConvertToVarchar.Checked);
                settingsKey.SetValue("ImportRefrenceAccess", chImportRefrenceAccess.Checked);
                settingsKey.SetValue("ImportObjectAccess", chImportObjectAccess.Checked);
                settingsKey.SetValue("TablesNameLeave", chTablesNameLeave.Checked);
                settingsKey.SetValue("FieldNameLeave", chFieldNameLeave.Checked);
                settingsKey.SetValue("FileAccess", chFileAccess.Checked);
                settingsKey.SetValue("Extractfiles", chExtractfiles.Checked);
                settingsKey.SetValue("ConvertTolist", chConvertToLists.Checked);
                settingsKey.SetValue("BackupDatabase", chBackupDatabase.Checked);
                settingsKey.SetValue("CheckNomenclatureClasses", cbCheckNomenclatureClasses.Checked);
                settingsKey.SetValue("CheckNotUniquieObjects", cbCheckNotUniquieObjects.Checked);
                settingsKey.SetValue("ImportArcivesSeparate", cbImportArcivesSeparate.Checked);
                settingsKey.SetValue("CheckDocumentImport", chkDocImport.Checked); 
            }
		}
		#endregion

		#region Functions
		/// <summary>
		/// Reads the source's references over the cached source credentials and binds them to the
		/// references grid; it is called each time the wizard moves forward onto that page.
		/// </summary>
		private void LoadRefernceList()
		{
			_refrenceList = new ImportedRefrenceList(cbSourceServer.Text, cbSourceDatabase.Text, _sourceLogin, _sourcePassword);
			selectAll.Enabled = true;
			unselectAll.Enabled = true;
            // The return value is kept as the documents base key, used later when the documents
            // row is added to the list.
            _idDocBase = _refrenceList.LoadFromServer();
			// The documents group is left out of the grid because its import flag is driven by the
			// document-import checkbox; FindAll builds a new list, so rows added to References
			// later do not appear here.
			this.gvRefrences.DataSource = _refrenceList.References.FindAll(or=>or.rowguid != SystemParameterGroups.Documents);
			gvRefrences.Invalidate();
		}

		/// <summary>
		/// Compares the destination database's format version with the one this build expects; on a
		/// mismatch it keeps the wizard on the current page and returns false.
		/// </summary>
		private bool CheckDestinationDBVersion(WizardPageChangingEventArgs e)
		{
			if (this.cbPlatform.SelectedIndex == 1)
			{
				throw new NotSupportedException();
			}
			int version = 0;
			// Any connection or query error is swallowed, so version stays 0 and the mismatch
			// message shows 0 as the found version.
			try
			{
                DatabaseToolkit.DatabaseInfo di = new DatabaseToolkit.SqlDatabaseInfo(this.cbServer.Text, rbLogin.SelectedIndex == 0 ? null : this.teUser.Text, rbLogin.SelectedIndex == 0 ? null : this.tePassword.Text, this.cbDatabase.Text, 600);
				version = di.DatabaseVersion;
			}
			catch
			{
			}
			if (version != FormatVersion.Database)
			{
				e.Page = e.PrevPage; // Remain on current page
				MessageBox.Show(
				   string.Format(Properties.Resources.InvalidDataBaseVersionError, version,
										 FormatVersion.Database), Properties.Resources.ReferenceImport, MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Runs a repository query against the server's master database; a non-empty text in its
		/// first column is treated as a refusal and thrown as an exception with that text.
		/// </summary>
		private bool CheckServerVersion(string server, string login, string password)
		{
			string sql;
			// The query text is a format template filled with the form title and two resource
			// messages, so the server-side check can build its own error text.
			sql = string.Format(SelroLia.DOCs.Queries.Repository.GetQuery(DatabaseServerType.SqlServer, "Converter.CheckSQLServerVersion", SqlValidatorMode.None),
								this.Text, Properties.Resources.SupportsSQL2005, Properties.Resources.InstalledVersion);
			using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(server, "master", login, password, 1433, 600))
			{
				using (DatabaseSession session = new DatabaseSession(gateway))
				{
					DbDataReader reader = null;
					try
					{
						reader = session.Database.ExecuteReader(sql);
						if (reader.Read())
						{
							if (!reader.IsDBNull(0)
								&& !string.IsNullOrEmpty(reader.GetString(0)))
							{
								// Throwing here makes TryConnectDatabase and the database popup
								// handlers show the server's message as a connection error.
								throw new Exception(reader.GetString(0));
							}
						}
					}
					finally
					{
						if (reader != null)
						{
							reader.Close();
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Calls the source's GetDbVersion procedure and accepts the database only if the returned
		/// text sorts at or after the minimum version; otherwise it shows a message and returns
		/// false.
		/// </summary>
		private bool CheckSourceDBVersion()
		{
			bool result = false;
			string _v = "725.0.0";
			using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(cbSourceServer.Text, cbSourceDatabase.Text, _sourceLogin, _sourcePassword))
			{
				using (DatabaseSession session = new DatabaseSession(gateway))
				{
					string sql = "GetDbVersion";

					using (var reader = (DbDataReader)session.Database.Execute(ExecuteType.Reader, sql, commandType: CommandType.StoredProcedure))
					{
						if (reader.Read())
							if (String.Compare(reader.GetString(0), _v) >= 0)
								result = true;
					}
				}

				if (!result)
				{
					MessageBox.Show(string.Format(Properties.Resources.OldVersionCheck, _v), Properties.Resources.ReferenceImport, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}

                return result;
			}
		}

		/// <summary>
		/// Checks the local path typed for each old file server and stops at the first bad one,
		/// naming it in the message; read-only folders are allowed here.
		/// </summary>
		private bool CheckSourceFileServers()
		{
			foreach (PreviousVersionFileServers.FileServer fileServer in _fileServers.previousfileservers)
			{
				string message;
				if (!IsValidDirectory(fileServer.realPath, out message, false) || !fileServer.IsFileServerDir())
				{
					MessageBox.Show(this, string.Format(Properties.Resources.NotFileServerDirectory, fileServer.realPath, fileServer.fileServerName), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return false;
				}
			}
			return true;
		}

		#region validators
		/// <summary>
		/// Persists each list that was actually loaded; a list stays null when its wizard page was
		/// never reached.
		/// </summary>
		private void SaveLists()
		{
			if (_refrenceList != null)
			{
				_refrenceList.SaveSettings();
			}

			if (_fileServers != null)
			{
				_fileServers.SaveSettings();
			}

			if (_archivators != null)
			{
				_archivators.SaveSettings();
			}
		}

		/// <summary>
		/// Saves each generated comparison page; those pages are found by the name prefix given in
		/// PrepareComparePages.
		/// </summary>
		private void SaveClassParametersSettings()
		{
			foreach (BaseWizardPage wizardPage in this.wizardControl.Pages)
			{
				if (wizardPage.Name.StartsWith("WpCompareControl"))
				{
					((wpCompareControl)wizardPage.Controls.Find(wizardPage.Name, false).First()).Save();
				}
			}
		}

		/// <summary>
		/// Loads the old file servers and archivators from the source, passing the temporary-files
		/// folder to both, and binds each to its grid.
		/// </summary>
		private void LoadFileServers()
		{
			_fileServers = new PreviousVersionFileServers(cbSourceServer.Text, cbSourceDatabase.Text, _sourceLogin, _sourcePassword);
			_fileServers.LoadFromServer(beDatabasePath.Text);
            this.gvFlileServers.DataSource = _fileServers.previousfileservers;
			_archivators = new PreviousVersionArchivators(cbSourceServer.Text, cbSourceDatabase.Text, _sourceLogin, _sourcePassword);
			_archivators.LoadFromServer(beDatabasePath.Text);
			this.gvArchivators.DataSource = _archivators.Archivators;
		}
		#endregion



		#endregion

		#region Controls

		private void LegacyForm_Load(object sender, EventArgs e)
		{
			// Overwrites the designer's build label on every load.
			lcBuildNumber.Text = "18.0.3.0";
			LoadSettings();
		}

		/// <summary>
		/// Blocks closing while a run is active: it pauses the worker at its next step, asks
		/// whether to cancel, then lets the worker either continue or throw.
		/// </summary>
		private void LegacyForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (_started)
			{

				e.Cancel = !_finished;
				if (!_finished)
				{
					this.wpProcess.AllowCancel = false;
					_paused = true;
					// Waits in 100 ms slices until the worker signals the event from TestCanceled
					// or the run finishes; DoEvents keeps the UI painting and lets Invoke calls
					// from the worker complete meanwhile.
					while (!_finished && !_cancelEvent.WaitOne(100, false))
					{
						Application.DoEvents();
					}
					// The run ended while waiting, so no question is asked; e.Cancel was already
					// computed from the old _finished value and keeps this close blocked.
					if (_finished)
					{
						_paused = false;
						return;
					}

					// The answer is stored before the pause is released, so the worker sees
					// _canceled already set when it leaves its wait loop.
					_canceled = MessageBox.Show(this, Properties.Resources.CancelQuestion, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
					this.wpProcess.AllowCancel = !_canceled;
					// Reset so that a later close attempt waits for a fresh signal instead of
					// passing at once.
					_cancelEvent.Reset();
					_paused = false;
				}
			}
		}

		private void beDatabasePath_EditValueChanged(object sender, EventArgs e)
		{

		}

		/// <summary>
		/// Opens a folder picker seeded with the current text; only a confirmed choice replaces the
		/// value.
		/// </summary>
		private void beDatabasePath_ButtonPressed(object sender, DevExpress.XtraEditors.Controls.ButtonPressedEventArgs e)
		{
            ButtonEdit be = (ButtonEdit)sender;

            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.Description = Properties.Resources.FileStorageFolder;
			dialog.ShowNewFolderButton = true;
            if (be.EditValue != null)
            {
                dialog.SelectedPath = be.EditValue.ToString();
            }
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                be.EditValue = dialog.SelectedPath;
            }
        }

        /// <summary>
        /// Fills the destination server list from the network scan on the first popup only; it also
        /// marks the database list stale, because the server may have changed.
        /// </summary>
        private void cbServer_QueryPopUp(object sender, CancelEventArgs e)
        {
            if (!_destinationServersFiled)
            {
                string[] servers = DatabaseToolkit.SqlDataSources.Sources;
                cbServer.Properties.Items.AddRange(servers);
                _destinationServersFiled = true;
            }
            _destinationDatabasesFiled = false;
            e.Cancel = false;
        }

		/// <summary>
		/// Same once-only fill for the source server list; the source database list is marked stale
		/// for the same reason.
		/// </summary>
		private void cbSourceServer_QueryPopUp(object sender, CancelEventArgs e)
		{
			if (!_sourceServersFiled)
			{
                string[] servers = DatabaseToolkit.SqlDataSources.Sources;
				cbSourceServer.Properties.Items.AddRange(servers);
				_sourceServersFiled = true;
			}
			_sourceDatabasesFiled = false;
			e.Cancel = false;
		}

		/// <summary>
		/// Clears the import flag on every reference except the documents group, whose flag belongs
		/// to the document-import checkbox.
		/// </summary>
		private void unselectAll_Click(object sender, EventArgs e)
		{
			// BeginUpdate/EndUpdate batch the row changes so the grid repaints once instead of
			// once per row.
			gvRefrences.BeginUpdate();
			foreach (ImportedRefrenceList.OLDRefrence ort in _refrenceList.References)
			{
				if (ort.rowguid != SystemParameterGroups.Documents)
				{
					ort.import = false;
				}
			}
			gvRefrences.Invalidate();
			gvRefrences.EndUpdate();
		}

		/// <summary>
		/// Mirror of unselectAll_Click: sets the import flag on every row except the documents
		/// group.
		/// </summary>
		private void selectAll_Click(object sender, EventArgs e)
		{
			gvRefrences.BeginUpdate();
			foreach (ImportedRefrenceList.OLDRefrence ort in _refrenceList.References)
			{
				if (ort.rowguid != SystemParameterGroups.Documents)
				{
					ort.import = true;
				}
			}
			gvRefrences.Invalidate();
			gvRefrences.EndUpdate();
		}
		#endregion

		#region WizardPages

		/// <summary>
		/// Checks the server version through master, then opens and closes one session on the given
		/// database; any failure surfaces as an exception to the caller. The folder and path
		/// arguments are not used on this path.
		/// </summary>
		private void TryConnectDatabase(DatabaseServerType platform, string serverName, string databaseName, string databaseFolder, string oraclePath, string login, string password)
		{
			if (platform == DatabaseServerType.SqlServer)
			{
				CheckServerVersion(serverName, login, password);

				using (var gateway = DatabaseGateway.CreateSqlGateway(serverName, databaseName, login, password))
				{
					gateway.BeginSession();
					gateway.EndSession();
				}
			}
			else
			{
				// Any platform other than SQL Server is rejected here.
				throw new NotImplementedException(string.Format("platform = {0}", platform));
			}
		}

		/// <summary>
		/// Builds a gateway from the current control text and the cached destination credentials;
		/// callers own it and must dispose it.
		/// </summary>
		private DatabaseGateway GetDestinationDatabase()
		{
			var platform = (DatabaseServerType)cbPlatform.SelectedIndex;
			string serverName = this.cbServer.Text;
			string databaseName = this.cbDatabase.Text;

			return DatabaseGateway.Create(platform, serverName, _destinationLogin, _destinationPassword, databaseName);
		}

		/// <summary>
		/// Builds the source gateway; it takes its platform from the same platform combo as the
		/// destination.
		/// </summary>
		private DatabaseGateway GetSourceDatabase()
		{
			var platform = (DatabaseServerType)cbPlatform.SelectedIndex;
			string serverName = this.cbSourceServer.Text;
			string databaseName = this.cbSourceDatabase.Text;

			return DatabaseGateway.Create(platform, serverName, _sourceLogin, _sourcePassword, databaseName);
		}

		/// <summary>
		/// Opens and closes one session to prove the destination is reachable; on failure it shows
		/// the error and returns false.
		/// </summary>
		private bool TestDestinationConnection(WizardPageChangingEventArgs e)
		{
			try
			{
				using (var gateway = GetDestinationDatabase())
				{
					gateway.BeginSession();
					gateway.EndSession();
				}

				return true;
			}
			catch (Exception exc)
			{
				e.Page = e.PrevPage; // Остаёмся на этой странице

				MessageBox.Show(this, Properties.Resources.ErrorConnectToServer + exc.Message,
					Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return false;
		}

		/// <summary>
		/// Same reachability test for the source database, with the same keep-page behaviour on
		/// failure.
		/// </summary>
		private bool TestSourceConnection(WizardPageChangingEventArgs e)
		{
			try
			{
				using (var gateway = GetSourceDatabase())
				{
					gateway.BeginSession();
					gateway.EndSession();
				}

				return true;
			}
			catch (Exception exc)
			{
				e.Page = e.PrevPage; // Остаёмся на этой странице

				MessageBox.Show(this, Properties.Resources.ErrorConnectToServer + exc.Message,
					Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			return false;
		}

		/// <summary>
		/// Thin wrapper so the form and the file-server list share one directory rule; read-only
		/// folders are rejected unless CheckReadOnly is false.
		/// </summary>
		private bool IsValidDirectory(string path, out string message, bool CheckReadOnly = true)
		{
			return PreviousVersionFileServers.FileServer.IsValidDirectory(path, out message, CheckReadOnly);
		}


		#endregion

		/// <summary>
		/// Validates and prepares data only when moving forward, branching on the page being left.
		/// It may redirect e.Page to a page other than the next one, and the final block loads data
		/// for whichever page is actually entered.
		/// </summary>
		private void wizardControl_SelectedPageChanging(object sender, WizardPageChangingEventArgs e)
		{
			if (e.Direction == Direction.Forward) // Переход вперёд 
			{
				if (e.PrevPage == wpDestinationServer)
				{
					if (!TestDestinationConnection(e))
					{
						e.Cancel = true;
						return;
					}

					// A wrong destination format version closes the whole wizard instead of
					// leaving the user on the page.
					if (!CheckDestinationDBVersion(e))
					{
						e.Cancel = true;
						this.Close();
						return;
					}

					string message;
					// The temporary-files folder must exist and be writable before the wizard may
					// continue.
					if (!IsValidDirectory(beDatabasePath.Text, out message))
					{
						MessageBox.Show(this, message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.Page = e.PrevPage;
						e.Cancel = true;
						return;
					}
				}
				else if (e.PrevPage == wpSource)
				{
					if (!TestSourceConnection(e))
					{
						e.Cancel = true;
						return;
					}

					// A source that is too old also closes the wizard.
					if (!CheckSourceDBVersion())
					{
						e.Cancel = true;
						this.Close();
						return;
					}
				}
				else if (e.PrevPage == wpRefrences)
				{
					// Leaving the references page decides which optional pages appear and requires
					// at least one reference to import.
					bool isValidRefrences = false;

					// Access import needs the users reference; if any access option is on but
					// users is not selected, it is selected silently after an error box.
					ImportedRefrenceList.OLDRefrence user = _refrenceList.References.Find(or => or.rowguid == SystemParameterGroups.Users);

					if (user != null)
					{
						if (user.import)
                            isValidRefrences = true;
						else if (chImportRefrenceAccess.Checked || chImportObjectAccess.Checked || chFileAccess.Checked)
							{
								MessageBox.Show(this, Properties.Resources.UsersReferenceWillBeImported, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
								user.import = isValidRefrences = true;
							}
					}
					UseWaitCursor = true;
					// Document import forces the file-server page into view and jumps straight to
					// it; it also counts as a valid selection even if no grid row is ticked.
					if (chkDocImport.Checked)
					{
						_importDocuments = true;
						this.wpFileServer.Visible = true;
                        e.Page = this.wpFileServer;                        
						isValidRefrences = true;
					}
					// Drafts are imported only when the drafts reference exists in the list and is
					// ticked; this also forces the file-server page.
					_importDrafts = _refrenceList.References.Find(or => or.import && or.rowguid == OldDatabaseMetods.OldGroupsGuid.Drafts) != null;
					if (_importDrafts)
					{
						_importDrafts = true;
						this.wpFileServer.Visible = true;
						e.Page = this.wpFileServer;
						isValidRefrences = true;
					}
					// The archivators page is only needed when files are imported and extraction
					// from archives is on; with neither documents nor drafts the file-server page
					// is hidden.
					if (_importDocuments || _importDrafts)
					{
						if (chExtractfiles.Checked)
							this.wpArchvators.Visible = true;
					}
					else
					{
						this.wpFileServer.Visible = false;
					}
					if (!isValidRefrences)
					{
						// Falls back to accepting any single ticked reference.
						if (_refrenceList.References.Find(or => or.import) != null)
						{
							isValidRefrences = true;
						}
					}
					UseWaitCursor = false;
					if (isValidRefrences)
					{
						// Documents depend on the technological-processes reference, so it is
						// added as a ticked row when missing, or its flag is set when present.
						ImportedRefrenceList.OLDRefrence technological = _refrenceList.References.FirstOrDefault(oldref => oldref.rowguid == SystemParameterGroups.TechnologicalProcesses);                        
						
						if (_importDocuments)
						{
							if (technological == null)
								_refrenceList.References.Add(new ImportedRefrenceList.OLDRefrence(true, Properties.Resources.TP, 0, SystemParameterGroups.TechnologicalProcesses));
							else
							{
								technological.import = _importDocuments;
							}
						}

						// When the archive-selection page is shown, comparison pages are built
						// later on leaving it; otherwise they are built now and inserted right
						// after the references page.
						bool check = PrepareSelectArchivePage(e);
						if (!check) PrepareComparePages(_refrenceList.References, this.wizardControl.Pages.IndexOf(e.PrevPage)+1, e);
                    }
                    else
                    {
						MessageBox.Show(this, Properties.Resources.NoReferenceSelected, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
						// Nothing was selected, so the wizard stays here.
						e.Page = e.PrevPage;
					}

				}

                else if (e.PrevPage == wpSelectArchivesStorage)
                {
                  
                    // The archive choices are final now, so the documents row is synced before
                    // comparison pages are built for it.
                    PutDocToRefList();
                    PrepareComparePages(_refrenceList.References, this.wizardControl.Pages.IndexOf(e.PrevPage) + 1, e);

                }

                else if (e.PrevPage == wpFileServer)
				{
					if (!CheckSourceFileServers())
					{
						e.Cancel = true;
						return;
					}
				}

				// This runs after any redirection above, so it loads data for the page actually
				// being entered, e.g. the file-server list when document import jumped there.
				if (e.Page == wpRefrences)
				{
					LoadRefernceList();
				}
				else if (e.Page == wpFileServer)
				{
					LoadFileServers();
				}
			}
		}

		/// <summary>
		/// Editor for the list-conversion grid's import column; the text box is disabled so only
		/// the two listed import modes can be chosen.
		/// </summary>
		RepositoryItem CreateActionComboBox()
		{
			var combo = new RepositoryItemComboBox();
			combo.TextEditStyle = TextEditStyles.DisableTextEditor;
			combo.Items.Add(new ComboBoxItem(SourceImport.auto));
			combo.Items.Add(new ComboBoxItem(SourceImport.convertToList));
			return combo;
		}

		/// <summary>
		/// Writes the default legacy settings into the destination before groups are loaded from
		/// it.
		/// </summary>
		private void RegisterDefaults(DatabaseGateway destinationdatabase)
		{
			var Defaults = new LegacyDefaults(destinationdatabase);
			Defaults.CreateDefaults();
		}

		/// <summary>
		/// Builds, or reuses, one comparison wizard page per destination group that has something
		/// to compare, and collects the groups that could become lists. Returns how many comparison
		/// pages are involved and points e.Page at the page to show next.
		/// </summary>
		private int PrepareComparePages(List<ImportedRefrenceList.OLDRefrence> references, int position, WizardPageChangingEventArgs e)
		{
            int CompareRefCount = 0;
			string serverName = this.cbServer.Text;
			string databaseName = this.cbDatabase.Text;
			string login = _destinationLogin;
			string password = _destinationPassword;
			// Neither gateway is disposed here, and the destination one keeps the session opened
			// below.
			var destinationdatabase = DatabaseGateway.CreateSqlGateway(serverName, databaseName, login, password);
			var sourcedatabase = DatabaseGateway.CreateSqlGateway(cbSourceServer.Text, cbSourceDatabase.Text, _sourceLogin, _sourcePassword);

			Cursor = Cursors.WaitCursor;
			// A session is started only when none is open, so calling this again does not stack
			// sessions.
			if (destinationdatabase.SessionCount == 0)
				destinationdatabase.BeginSession();
			RegisterDefaults(destinationdatabase);
			var legacyGroups = new LegacyGroups(destinationdatabase);
			legacyGroups.Load();
			var pGateway = new ParameterGroupsGateway(destinationdatabase, ClientSessionData.CreateAdministratorSession(destinationdatabase));
			var odd = new OldDatabaseMetods.OldDatabase(sourcedatabase);
			odd.RepareParameters();
            _groupCaptions.Clear();
			// Only ticked references are processed; each may map to several destination groups.
			foreach (ImportedRefrenceList.OLDRefrence rowRef in references.FindAll(or => or.import))
			{
				var sourceToDestinationRefrence = legacyGroups.FindNewListAdd(rowRef.rowguid);
				LegacyGroups.LegacyGroup legacyGroupFile;
				// The documents reference also brings in the files group, and both are forced to
				// import into existing groups with their pages shown.
				if (rowRef.rowguid == SystemParameterGroups.Documents)
				{
					legacyGroupFile = legacyGroups.FindNew(SystemParameterGroups.Files, SystemParameterGroups.Files);
					sourceToDestinationRefrence.Add(legacyGroupFile);
					foreach (var factory in sourceToDestinationRefrence)
					{
						factory.Import = SourceImport.intoExisting;
						factory.ShowInterfaceImport = ShowInterfaceType.Visible;
					}
				}
				foreach (LegacyGroups.LegacyGroup currentgroup in sourceToDestinationRefrence)
				{
					// Groups whose import mode is a skip mode get neither a list-conversion row
					// nor a page.
					if (!SourceImport.Skip(currentgroup.Import))
					{
						var gk = new GuidKey(0, currentgroup.NewGuid);
						ParameterGroupCollection gr = pGateway.GetParameterGroupTree(gk, LoadChildParameterGroupsMode.All, false, true);
						// With conversion to lists on, a group in auto mode that passes both
						// checks is switched to list mode and saved; any group passing both checks
						// gets a row on the list page whatever its mode.
						if (chConvertToLists.Checked)
						{
							bool valid = odd.IsValidToListConversion(currentgroup, legacyGroups.legacyParameters);
							if (valid && currentgroup.Import == SourceImport.auto && OldDatabaseMetods.OldGroupsGuid.ConvertibleToList(currentgroup.OldGuid))
							{
								currentgroup.Import = SourceImport.convertToList;
								legacyGroups.Insert(currentgroup);
							}
							if (valid && OldDatabaseMetods.OldGroupsGuid.ConvertibleToList(currentgroup.OldGuid))
							{
                                string caption = rowRef.caption;
                                // The row caption prefers the destination group's own caption over
                                // the old reference caption.
                                if (gr != null && gr.Count() > 0)
                                {                                   
                                      caption = gr.First().Caption;
                                }
                                _groupCaptions.Add(new LegacyGroups.LegacyGroupCaption(currentgroup, caption));
                            }
                        }
						else if (currentgroup.Import == SourceImport.convertToList)
						{
							currentgroup.Import = SourceImport.auto;
							legacyGroups.Insert(currentgroup);
						}

						// A page is made only for visible groups whose destination tree is
						// non-empty.
						if (ShowInterfaceType.isVisible(currentgroup.ShowInterfaceImport) && gr != null && gr.Count() > 0)
						{
							// The name encodes old and new group keys; it lets a second pass reuse
							// an existing page and lets SaveClassParametersSettings find the pages
							// by prefix.
							string name = string.Format("WpCompareControl{0}_{1}", currentgroup.OldGuid, currentgroup.NewGuid);
							bool check = false;
							foreach (BaseWizardPage item in wizardControl.Pages)
							{
								if (item.Name == name)
								{
                                    CompareRefCount++;
									e.Page = item;
									check = true;
									break;
								}
							}
							if (!check)
							{
                                CompareRefCount++;
                                int DocID = 0;
                                string DocName = string.Empty;
                                // When archives were chosen, the group's matching archive supplies
                                // the document key and name used for the page caption.
                                if (cSelectArchiveDestination1.SelectArchives != null)
                                {
                                    var selectarc = cSelectArchiveDestination1.SelectArchives.Archives.FirstOrDefault(la => la.LegacyGroupId.PK == currentgroup.PK);                                                             
                                    if (selectarc != null)
                                    {                                       
                                        DocID = selectarc.DocId;
                                        DocName = selectarc.Name;
                                    }                                
                                }

                                var comare = new ComareRefrence(currentgroup, sourcedatabase, destinationdatabase, legacyGroups, false, DocID);
								comare.Prepare();

                                if (DocName != string.Empty)
                                {
                                    comare.Name = String.Format("Хранилище {0} справочника {1}", DocName, comare.Name);
                                }

								var wpageCompareControl = new WizardPage();

								var wpCompareControl = new wpCompareControl(comare);
								wpCompareControl.Dock = DockStyle.Fill;
								wpCompareControl.Name = name;

								wpageCompareControl.AllowBack = true;
								wpageCompareControl.AllowNext = true;
								wpageCompareControl.AllowCancel = true;
								wpageCompareControl.AllowDrop = true;

								wpageCompareControl.Text = string.Format(Properties.Resources.CheckReferenceTypesParameters, comare.Name);

								wpageCompareControl.Name = name;
								// Every new page is inserted at the same index, so later pages
								// push earlier ones right; e.g. pages A then B inserted at 4 end
								// up as B, A, and e.Page ends on B, the first of them.
								this.wizardControl.Pages.Insert(position, wpageCompareControl);
								wpageCompareControl.Controls.Add(wpCompareControl);
								e.Page = wpageCompareControl;
							}
						}
					}
				}

			}
			Cursor = Cursors.Default;
            // The list page shows only when some group can become a list; with no comparison pages
            // the wizard goes straight to it.
            if (_groupCaptions.Count() == 0)
            {
                wpSetReferenceConvertToList.Visible = false;
            }
            else
            {
                wpSetReferenceConvertToList.Visible = true;
                this.gcToList.DataSource = _groupCaptions;
                gcListImportType.ColumnEdit = CreateActionComboBox();
                if (CompareRefCount == 0)
                    e.Page = wpSetReferenceConvertToList;
            }
            return CompareRefCount;
        }

        /// <summary>
        /// Shows the archive-selection page only for document import; otherwise every archive is
        /// disabled so later steps see none selected. Returns whether the page is shown.
        /// </summary>
        private bool PrepareSelectArchivePage(WizardPageChangingEventArgs e)
        {
            this.wpSelectArchivesStorage.Visible = _importDocuments;
            legacySelectArchives = new LegacySelectArchives(GetDestinationDatabase(), GetSourceDatabase());
            if (this.wpSelectArchivesStorage.Visible)
            {
                e.Page = this.wpSelectArchivesStorage;
                cSelectArchiveDestination1.Initialize(legacySelectArchives);
            }
            else
                legacySelectArchives.DisableAll();

            return this.wpSelectArchivesStorage.Visible;
        }

        /// <summary>
        /// Entering the process page saves all settings, builds the action group and starts the
        /// worker thread; errors while preparing end the run at once through Finished.
        /// </summary>
        private void wizardControl_SelectedPageChanged(object sender, WizardPageChangedEventArgs e)
        {
            if (e.Page == wpProcess)
            {
                try
                {
                    SaveSettings();
                    SaveLists();
                    SaveClassParametersSettings();

                    SetupActionGroup actions = CreateActions();

                    // The bar is scaled to the total action weight, so each completed action
                    // advances it by its own SelfWeight.
                    progressBarControl.Position = _position = 0;
                    progressBarControl.Properties.Maximum = actions.Weight;

                    _started = true;
                    (new Thread(Process)).Start(actions);
                }
                catch (Exception exc)
                {
                    Finished(exc);
                }
            }
            // Leaving the archive page stores the user's archive choices, in either direction.
            if(e.PrevPage == wpSelectArchivesStorage)
            {
                cSelectArchiveDestination1.Save();
            }
        }

        #region Work Functions

        /// <summary>
        /// Worker-thread body: runs the actions with database transactions switched off, reports
        /// the result on the UI thread, and after a failure restores the backup when one was taken.
        /// </summary>
        private void Process(object param)
        {
            bool useBackup = false;
            SetupActionGroup actions = (SetupActionGroup)param;
            try
            {
                // Transactions are switched off for the whole import and switched back on in
                // finally, even after a failure.
                SelroLia.DOCs.Database.Transaction.UseDbTransactions = false;
                // The worker thread gets the product culture, so its messages match the UI
                // language.
                ProductConfiguration.SetCurrentThreadCulture();

                if (actions.Database.SessionCount == 0)
                {
                    actions.Database.BeginSession();
                }

                actions.Run();

                Invoke(new FinishedCallback(Finished), new object[] { null });
            }
            catch (Exception exc)
            {
                // Finished is marshalled only while the form's handle exists; Invoke on a
                // destroyed form would throw here.
                if (Created)
                {
                    Invoke(new FinishedCallback(Finished), new object[] { exc });
                }
                useBackup = true;
            }
            finally
            {
                SelroLia.DOCs.Database.Transaction.UseDbTransactions = true;

                // A restore runs only after a failure, with backup enabled, and when the backup
                // got a name during the run.
                if (useBackup && chBackupDatabase.Checked && _backup.Name != String.Empty)
                {
                    SetProgressPosition(0);
                    // _finished is cleared again so the form cannot be closed while the restore
                    // runs; ExecuteRestoreDatabase sets it back.
                    _finished = false;
                    SetMaxProgress(actions.Count());
                    SetNextButton(false);

                    // If the failure dropped the connection, it is reopened with credentials read
                    // fresh from the login controls.
                    if (actions.Database == null)
                    {
                        DatabaseServerType platform = (DatabaseServerType)cbPlatform.SelectedIndex;
                        string serverName = this.cbServer.Text;
                        string databaseName = this.cbDatabase.Text;
                        string login = rbLogin.SelectedIndex == 0 ? String.Empty : teUser.Text;
                        string password = rbLogin.SelectedIndex == 0 ? String.Empty : tePassword.Text;
						int port;
						switch (platform)
						{
							case DatabaseServerType.SqlServer:
								port = 1433;
								break;
							case DatabaseServerType.Oracle:
								port = 1521;
								break;
							default:
								port = 5432;
								break;
						}
                        actions.OpenConnection(platform, serverName, databaseName, login, password, port);
                    }

                    ExecuteRestoreDatabase(actions);

                    SetNextButton(true);
                }
                
                // The connection is closed on every path, success or failure.
                actions.CloseConnection();
            }
        }
        #endregion
        /// <summary>
        /// Keeps the documents row in the reference list in step with the document-import flag,
        /// adding it when documents are wanted but the row is missing and a documents base key is
        /// known.
        /// </summary>
        private void PutDocToRefList()
        {
            if (_refrenceList != null && _refrenceList.References != null)
            {

                ImportedRefrenceList.OLDRefrence documents = _refrenceList.References.Find(or => or.rowguid == SystemParameterGroups.Documents);
                if (documents != null)
                {
                    documents.import = _importDocuments;
                }
                else if (_importDocuments && _idDocBase != 0)
                {
                    documents = new ImportedRefrenceList.OLDRefrence(true, "Базовые параметры документов", _idDocBase, SystemParameterGroups.Documents);
                    _refrenceList.References.Add(documents);
                }
            }
        }

        /// <summary>
        /// Turns the wizard's choices into one ordered action group; the order of the Add calls is
        /// the order of execution, so a step that depends on an earlier one must be added after it.
        /// </summary>
        private SetupActionGroup CreateActions()
        {
            var platform = (DatabaseServerType)cbPlatform.SelectedIndex;
            this.Cursor = Cursors.WaitCursor;
            string serverName = this.cbServer.Text;
            string databaseName = this.cbDatabase.Text;
            LegacyAccessTypes SelectAccesses = null;

            SetupActionGroup actions = new SetupActionGroup(Properties.Resources.Docs11Import, true);
            int port;
            switch (platform)
            {
                case DatabaseServerType.SqlServer:
                    port = 1433;
                    break;
                case DatabaseServerType.Oracle:
                    port = 1521;
                    break;
                default:
                    port = 5432;
                    break;
            }
            // Opens the destination connection held by the group; every action that uses
            // actions.Database relies on it.
            actions.OpenConnection(platform, serverName, databaseName, _destinationLogin, _destinationPassword, port);

            var sourceDataBase = DatabaseGateway.CreateSqlGateway(this.cbSourceServer.Text, this.cbSourceDatabase.Text, _sourceLogin, _sourcePassword);
            // All actions share this context, which carries the source gateway, the import mode
            // and the legacy links collected during the run.
            ImportContext context = new ImportContext(sourceDataBase, ImportMode.ConvertFromPreviousVersion, false);
            context.LegacyLinks = new LegacyObjectLinks();
            PutDocToRefList();
            if (_importDocuments)
            {
                // The documents group's show and import columns are set directly in the legacy
                // groups table before any action runs.
                using (DatabaseSession session = new DatabaseSession(GetDestinationDatabase()))
                {
                    UpdateQueryBuilder q = UpdateQueryBuilder.Create(LegacyGroups._tableName, session.Database);
                    q.SetFieldValue("show", 1);
                    q.SetFieldValue("import", 2);
                    q.Where.AddTerm("oldGuid", "=", q.Escape(SystemParameterGroups.Documents));
                    q.ExecuteNonQuery();
                }
                if (listDocIds == null)
                    listDocIds = new List<int>();
           }
            // The backup is added first, so it is taken before any import step changes the
            // database.
            if (chBackupDatabase.Checked)
            {
                _backup.Path = this.beDatabasePath.Text;
                _backup.DatabaseName = this.cbDatabase.Text;
                DatabaseToolkit.DatabaseInfo info = new DatabaseToolkit.SqlDatabaseInfo(this.cbServer.Text, _destinationLogin, _destinationPassword, this.cbDatabase.Text, 600);
                actions.Add(new BackupDatabaseAction(_backup, info, null));
            }
            #region Импорт прав
			// Access types are imported before the structures when any access option is on; no
			// access filter is passed, because SelectAccesses stays null.
			if (chImportObjectAccess.Checked || chImportRefrenceAccess.Checked)
            {
                actions.Add(new Actions.ImportAccessTypes(context, this.cbSourceServer.Text, this.cbSourceDatabase.Text, _sourceLogin, _sourcePassword, SelectAccesses));
            }
            #endregion
            ParameterGroupCollection groups = new ParameterGroupCollection();
            List<LegacyGroups.LegacyGroup> noclassedtopogroups = null;
            var prepareimportaction = new PrepareImportBaseStructures(sourceDataBase, actions.Database);
            // Adds the base structure actions and returns, through the out value, groups that
            // CheckNomenclatureObjectsAction is given later.
            prepareimportaction.Run(context, groups, actions, _refrenceList, chTablesNameLeave.Checked, chFieldNameLeave.Checked, chConvertToVarchar.Checked, chConvertToLists.Checked, out noclassedtopogroups);
   
			// User structures also depend on whether archives were chosen on the archive page.
			var prepareimportUseraction = new PrepareImportUserStructures(sourceDataBase, actions.Database, wpSelectArchivesStorage.Visible, cSelectArchiveDestination1.SelectArchives);
			prepareimportUseraction.Run(context, groups, actions, _refrenceList, chTablesNameLeave.Checked, chFieldNameLeave.Checked, chConvertToVarchar.Checked, chConvertToLists.Checked, chImportObjectAccess.Checked);
 
            actions.Add(new Actions.UpdateRefrenceLinkedParamsAction(context, this.beDatabasePath.Text));
            
            actions.Add(new Actions.ImportClassesAction(context, this.cbSourceServer.Text, this.cbSourceDatabase.Text,
                                                    _sourceLogin, _sourcePassword, _refrenceList));

            if (cbCheckNomenclatureClasses.Checked && noclassedtopogroups.Count > 0)
            {
                var chnomen = new Actions.CheckNomenclatureObjectsAction(context, cbSourceServer.Text, cbSourceDatabase.Text,
                    _sourceLogin, _sourcePassword, _importDocuments);

                chnomen.NomenclatureLegacyGroups = noclassedtopogroups;
                actions.Add(chnomen);
            }

            if (cbCheckNotUniquieObjects.Checked)
            {
                actions.Add(new Actions.CheckSimilarObjectsAction(context, cbSourceServer.Text, cbSourceDatabase.Text,_sourceLogin, _sourcePassword, _refrenceList, _importDocuments, cSelectArchiveDestination1.SelectArchives));
            }

			// Запуск action для проверки параметров 
			if (_importDocuments)
			{
				actions.Add(new Actions.CheckNomenclatureParametersAction(context)); 
			}

            //импорт файлов из архива
            if (_importDocuments)
            {
                // One file import action is added per selected archive, each limited to that
                // archive's document key and captioned with its name.
                foreach (var item in cSelectArchiveDestination1.SelectArchives.Archives)
                {
                    actions.Add(new Actions.ImportFilesAction(sourceDataBase, 0, SystemParameterGroups.Files, string.Format("Файлы ({0})", item.Name),
                        context, this.beDatabasePath.Text, String.Empty, _fileServers, chExtractfiles.Checked, _archivators, chImportObjectAccess.Checked, SystemParameterGroups.Files, item.DocId));
                } 
            }
            if (_importDrafts)
                actions.Add(new Actions.ImportDraftObjectsAction(sourceDataBase, 0, OldDatabaseMetods.OldGroupsGuid.Drafts, "Эскизы",
					context, this.beDatabasePath.Text, String.Empty, _fileServers, chExtractfiles.Checked, _archivators, chImportObjectAccess.Checked, SystemParameterGroups.Files, 0));
            
            // Reference objects are added after files and drafts; listDocIds is null unless
            // documents are imported.
            var impRefAccorject = new PrepareImportRefrenceObjects(sourceDataBase, chImportObjectAccess.Checked, actions.Database, wpSelectArchivesStorage.Visible, cSelectArchiveDestination1.SelectArchives, listDocIds);
            impRefAccorject.Run(context, actions, this.beDatabasePath.Text, _refrenceList);
            actions.Add(new Actions.UpdateImportedRefrenceObjectsAction(context, this.beDatabasePath.Text));
            
            if (_importDocuments)
            {
                #region Импорт связей изделий с деревом Legacy
                actions.Add(new Actions.ImportLegacyFragmentsAction(sourceDataBase, Properties.Resources.CreateLegacyFragments, context));
                #endregion Импорт связей изделий с деревом Legacy
            }

            #region Импорт доступа на справочники/объекты
            if (chImportRefrenceAccess.Checked || chImportObjectAccess.Checked)
            {
                      
                actions.Add(new Actions.ImportRefrenceAccessAction(context, this.cbSourceServer.Text, this.cbSourceDatabase.Text,
                                                           _sourceLogin, _sourcePassword, _refrenceList, SelectAccesses,
                                                           chImportRefrenceAccess.Checked, chImportObjectAccess.Checked));
            }
            #endregion Импорт доступа
            // Handlers are attached last; they drive the progress bar, the output list and pause
            // or cancel checks.
            actions.Running += new RunningActionEventHandler(actions_Running);
            actions.Completed += new ActionCompletedEventHandler(actions_Completed);
            actions.Failed += new ActionFailedEventHandler(actions_Failed);
            Cursor = Cursors.Default;
            return actions;
        }

        /// <summary>
        /// Logs the failing action's text with an error suffix; hidden actions are not shown.
        /// </summary>
        void actions_Failed(ActionEventArgs args)
        {
            if (args.Action.Visible)
            {
                Output(args.Action + Properties.Resources.Error);
            }
        }

        /// <summary>
        /// Adds the finished action's weight to the running total and moves the bar there.
        /// </summary>
        void actions_Completed(ActionEventArgs args)
        {
            _position += args.Action.SelfWeight;
            SetProgressPosition(_position);
        }

        /// <summary>
        /// Called before each step; it first honours pause and cancel, then updates either the
        /// sub-step label or the main output and progress.
        /// </summary>
        void actions_Running(ActionEventArgs args)
        {
            TestCanceled();

            // Sub-action events only drive the secondary label: shown with their text while they
            // report a total, hidden when the total is zero.
            if (args is Actions.SubActionEventArgs)
            {
                Actions.SubActionEventArgs saea = (Actions.SubActionEventArgs)args;
                if (saea.TotalCount != 0)
                {
                    SetSubProgressPosition(true, saea.ToString());
                }
                else
                {
                    SetSubProgressPosition(false, null);
                }
                return;
            }

            if (args.Action.Visible)
            {
                Output(args.Action.ToString());
            }

            Output(args.Messages);

            // Interpolates inside the running action, e.g. _position 40, SelfWeight 10, step 3 of
            // 4 gives 40 + 30 / 4 = 47 with integer division.
            if (args.TotalCount != 0)
            {
                SetProgressPosition(_position + ((args.Counter * args.Action.SelfWeight) / args.TotalCount));
            }
        }

        /// <summary>
        /// Like the other setters below, it re-calls itself through Invoke when reached from the
        /// worker thread, so the label is only touched on the UI thread.
        /// </summary>
        private void SetSubProgressPosition(bool visible, string text)
        {
            if (InvokeRequired)
            {
                Invoke(new SetSubProgressPositionCallback(SetSubProgressPosition), new object[] { visible, text });
                return;
            }

            subProcessLabel.Visible = visible;
            subProcessLabel.Text = text;
        }

        #region Work Functions
        /// <summary>
        /// Runs on the worker thread at each action step: while the UI is asking about cancelling,
        /// it signals _cancelEvent and sleeps in 100 ms steps until released, then throws if
        /// cancelling was confirmed.
        /// </summary>
        void TestCanceled()
        {
            if (_paused)
            {
                _cancelEvent.Set();
                while (_paused)
                {
                    Thread.Sleep(100);
                }
            }
            if (_canceled)
            {
                throw new Exception(Properties.Resources.CancelByUser);
            }
        }

        void SetProgressPosition(int position)
        {
            if (InvokeRequired)
            {
                Invoke(new SetProgressCallback(SetProgressPosition), new object[] { position });
                return;
            }

            progressBarControl.Position = position;
        }

        void SetMaxProgress(int max)
        {
            if (InvokeRequired)
            {
                Invoke(new SetProgressCallback(SetMaxProgress), new object[] { max });
                return;
            }

            progressBarControl.Properties.Maximum = max;
        }

        void SetNextButton(bool allow)
        {
            if (InvokeRequired)
            {
                Invoke(new SetSetNextCallback(SetNextButton), new object[] { allow });
                return;
            }

            this.wpProcess.AllowNext = allow;
        }

        void AsyncError(Exception ex)
        {
            MessageBox.Show(this, ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// Runs on the UI thread at the end of the run: with no exception it writes the completion
        /// text; with one it logs it, prints each message line and turns the bar red. Either way it
        /// enables Next, disables Cancel and marks the run finished.
        /// </summary>
        void Finished(Exception ex)
        {
            // The bar is forced full even after an error, so the red colour fills it.
            progressBarControl.Position = progressBarControl.Properties.Maximum;

            if (ex == null)
            {
                if (lbOutput.Items.Count != 0)
                {
                    Output(String.Empty);
                }

                Output(Properties.Resources.Complete);
                Output(String.Empty);
                Output(String.Empty);

                lcFinishMessage.Text = string.Join("\r\n", new string[] { Properties.Resources.CompleteSuccessful });
            }
            else
            {
                LogException(ex);
                if (lbOutput.Items.Count != 0)
                {
                    Output(String.Empty);
                }

                // Multi-line messages are split on newlines and trimmed, giving one list entry per
                // line.
                Output(ex.Message.Split('\n').Select(msg=>msg.Trim()).ToArray());
                Output(String.Empty);
                Output(String.Empty);

                lcFinishMessage.Text = string.Join("\r\n", new string[] { Properties.Resources.CompleteWithErrors });

                progressBarControl.Properties.StartColor = Color.Red;
                progressBarControl.Properties.EndColor = Color.Red;
                progressBarControl.Properties.ProgressViewStyle = DevExpress.XtraEditors.Controls.ProgressViewStyle.Solid;
                progressBarControl.Properties.LookAndFeel.Style = DevExpress.LookAndFeel.LookAndFeelStyle.Style3D;
                progressBarControl.Properties.LookAndFeel.UseDefaultLookAndFeel = false;
                progressBarControl.Invalidate();
            }
            if (lbOutput.Items.Count > 0)
            {
                lbOutput.MakeItemVisible(lbOutput.Items.Count - 1);
            }

            wpProcess.AllowNext = true;
            wpProcess.AllowCancel = false;
            wpComplete.AllowCancel = false;
            wizardControl.FinishText = Properties.Resources.Close;
            _finished = true;
        }

        /// <summary>
        /// Adds a restore action built from the group's current database connection and runs the
        /// group again; _canceled is cleared first, so TestCanceled does not abort the restore.
        /// </summary>
        void ExecuteRestoreDatabase(SetupActionGroup actions)
        {
            UseWaitCursor = true;
            _canceled = false;
            

            actions.Add(new RestoreDatabaseAction(_backup, new DatabaseToolkit.SqlDatabaseInfo(actions.Database), null));

            actions.Run();

            _finished = true;

            UseWaitCursor = false;
        }
      
        void Output(string message)
        {
            Output(new string[] { message });
        }

        /// <summary>
        /// Appends lines on the UI thread and auto-scrolls only if the last line was fully visible
        /// beforehand, so a user who scrolled up to read is not pulled back down.
        /// </summary>
        void Output(string[] messages)
        {
            if (InvokeRequired)
            {
                Invoke(new OutputCallback(Output), new object[] { messages });
                return;
            }

            Rectangle lastVisibleRect = lbOutput.GetItemRectangle(lbOutput.Items.Count - 1);
            Rectangle listRect = lbOutput.ClientRectangle;

            // An empty list always counts as scrolled to the end.
            bool isScrollToEnd = (lbOutput.Items.Count == 0)
                || ((!lastVisibleRect.IsEmpty) && (listRect.Top <= lastVisibleRect.Top)
                    && (listRect.Bottom >= lastVisibleRect.Bottom));

            if (messages != null)
            {
                lbOutput.Items.AddRange(messages);
            }

            if (isScrollToEnd)
            {
                lbOutput.MakeItemVisible(lbOutput.Items.Count - 1);
            }
        }
        #endregion

        /// <summary>
        /// Appends the exception and all its inner exceptions, between two timestamped markers, to
        /// a file in the temp folder and points the output list to it; any failure while logging is
        /// ignored.
        /// </summary>
        private void LogException(Exception ex)
        {
            try
            {
                string logFileName = Path.Combine(Path.GetTempPath(), Properties.Resources.LogFileName);
                // The writer opens in append mode, so earlier runs' entries are kept.
                using (StreamWriter logFile = new StreamWriter(logFileName, true))
                {
                    logFile.WriteLine();
                    logFile.WriteLine("<<-- {0}", DateTime.Now);
                    logFile.WriteLine();

                    while (ex != null)
                    {
                        logFile.Write(ex);
                        logFile.WriteLine();

                        ex = ex.InnerException;

                        if (ex != null)
                        {
                            logFile.WriteLine("InnerException");
                            logFile.WriteLine();
                        }
                    }

                    logFile.WriteLine();
                    logFile.WriteLine("-->> {0}", DateTime.Now);
                    logFile.WriteLine();
                    logFile.WriteLine();
                }

                Output(String.Format(Properties.Resources.SeeAlso, logFileName));
                Output(String.Empty);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closing goes through FormClosing, which blocks or pauses an active run.
        /// </summary>
        private void wizardControl_CancelClick(object sender, CancelEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Finish is refused until the run has finished.
        /// </summary>
        private void wizardControl_FinishClick(object sender, CancelEventArgs e)
        {
            e.Cancel = !_finished;

            if (_finished)
            {
                Close();
            }
        }

        /// <summary>
        /// Index 1 is the server-account option; index 0 disables the credential boxes and clears
        /// the cached credentials.
        /// </summary>
        private void rbLogin_SelectedIndexChanged(object sender, EventArgs e)
        {
            teUser.Enabled = (rbLogin.SelectedIndex == 1);
            tePassword.Enabled = (rbLogin.SelectedIndex == 1);
            _destinationLogin = rbLogin.SelectedIndex == 0 ? String.Empty : teUser.Text;
            _destinationPassword = rbLogin.SelectedIndex == 0 ? String.Empty : tePassword.Text;
        }

        /// <summary>
        /// Typing updates the cache even while the Windows account is chosen; the radio handler and
        /// LoadSettings clear it again.
        /// </summary>
        private void teUser_EditValueChanged(object sender, EventArgs e)
        {
            _destinationLogin = teUser.Text;
        }

        private void tePassword_EditValueChanged(object sender, EventArgs e)
        {
            _destinationPassword = tePassword.Text;
        }

        /// <summary>
        /// Wired to both the index and value change events of the source radio group, so either one
        /// refreshes the cached credentials.
        /// </summary>
        private void rbSourceLogin_SelectedIndexChanged(object sender, EventArgs e)
        {
            teSourceUser.Enabled = (rbSourceLogin.SelectedIndex == 1);
            teSourcePassword.Enabled = (rbSourceLogin.SelectedIndex == 1);
            _sourceLogin = rbSourceLogin.SelectedIndex == 0 ? String.Empty : teSourceUser.Text;
            _sourcePassword = rbSourceLogin.SelectedIndex == 0 ? String.Empty : teSourcePassword.Text;
        }

        private void teSourceUser_EditValueChanged(object sender, EventArgs e)
        {
            _sourceLogin = teSourceUser.Text;
        }

        private void teSourcePassword_EditValueChanged(object sender, EventArgs e)
        {
            _sourcePassword = teSourcePassword.Text;
        }

        /// <summary>
        /// After a reference row is edited and ticked, with link expansion on, the references
        /// linked to its table are marked as well, so dependent references come along.
        /// </summary>
        private void gridView1_RowUpdated(object sender, DevExpress.XtraGrid.Views.Base.RowObjectEventArgs e)
        {
            ImportedRefrenceList.OLDRefrence val = e.Row as ImportedRefrenceList.OLDRefrence;
            if (val != null)
            {
                if(val.import && chExtractLinks.Checked)
                {
                    Cursor = Cursors.WaitCursor;
                    gvRefrences.BeginUpdate();
                    _refrenceList.CheckLinked(val.partableid, chExtractLinks.Checked, true);
                    gvRefrences.Invalidate();
                    gvRefrences.EndUpdate();
                    Cursor = Cursors.Default;
                }
            }

        }

        private void gridView2_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
         
        }

        /// <summary>
        /// Saves a row of the list-conversion grid to the destination's legacy groups as soon as it
        /// is edited, using a new gateway each time.
        /// </summary>
        private void gridView2_RowUpdated(object sender, DevExpress.XtraGrid.Views.Base.RowObjectEventArgs e)
        {
            LegacyGroups.LegacyGroup val = e.Row as LegacyGroups.LegacyGroupCaption;
            if (val != null)
            {
                string serverName = this.cbServer.Text;
                string databaseName = this.cbDatabase.Text;
                string login = _destinationLogin;
                string password = _destinationPassword;
                var destinationdatabase = new LegacyGroups(DatabaseGateway.CreateSqlGateway(serverName, databaseName, login, password));
                destinationdatabase.Insert(val);

            }
        }

        /// <summary>
        /// Only the first editor button opens the folder picker; the chosen folder becomes the file
        /// server's local path.
        /// </summary>
        private void _repositoryItemButtonEdit_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            ButtonEdit be = (ButtonEdit)sender;
            if (be.Properties.Buttons.IndexOf(e.Button) == 0)
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    dialog.Description = Properties.Resources.SectionFilesPath;
                    dialog.ShowNewFolderButton = true;
                    if (be.EditValue != null)
                    {
                        dialog.SelectedPath = be.EditValue.ToString();
                    }

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        be.EditValue = dialog.SelectedPath;
                    }
                }
            }
        }

        /// <summary>
        /// Same picker for an archivator's path column.
        /// </summary>
        private void repositoryItemButtonEdit1_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            ButtonEdit be = (ButtonEdit)sender;
            if (be.Properties.Buttons.IndexOf(e.Button) == 0)
            {
                using (FolderBrowserDialog dialog = new FolderBrowserDialog())
                {
                    dialog.Description = Properties.Resources.ArchivatorPath;
                    dialog.ShowNewFolderButton = true;
                    if (be.EditValue != null)
                    {
                        dialog.SelectedPath = be.EditValue.ToString();
                    }

                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        be.EditValue = dialog.SelectedPath;
                    }
                }
            }
        }

        /// <summary>
        /// Copies every output line to the clipboard; the builder is pre-sized at 100 characters
        /// per line.
        /// </summary>
        private void miCopy_Click(object sender, EventArgs e)
        {
            StringBuilder sb = new StringBuilder(lbOutput.Items.Count * 100);
            foreach (object item in lbOutput.Items)
            {
                sb.AppendLine(item.ToString());
            }

            Clipboard.SetText(sb.ToString());
        }

        #region DatabaseMethods
        /// <summary>
        /// Lists the databases on a server that contain an object with a given name; 11 selects the
        /// name for the source format, any other value the one for the destination. Other platforms
        /// return an empty list.
        /// </summary>
        public List<string> GetDocsDatabaseNames(DatabaseServerType platform, string serverName, string login, string password, int version)
        {
            List<string> result = new List<string>();
            if (platform == DatabaseServerType.SqlServer)
            {
				string tableName = "f_GetDatabaseVersion";
				if(version == 11)
				{
					tableName = "parplaces";
				}
				using (SqlDatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(serverName, "master", login, password))
				{
					// The script appends " union select '<db>' from [<db>].sys.objects where name
					// = '<object>'" for each database; SUBSTRING from 7 drops the first six
					// characters, the leading " union", leaving one valid union query.
					string sql = @"declare @Objectname sysname;" +
					string.Format("Set @Objectname = '{0}';", tableName) +
					@"Declare @script varchar(max);
										Set @script = '';
										select @script = @script + ' union select ' + char(39) + name + char(39) + ' from [' + name +'].sys.objects where name =' + char(39) + @Objectname + char(39) from sys.databases;
										set @script = SUBSTRING(@script, 7, LEN(@script));
										exec (@script)";
					using (DatabaseSession session = new DatabaseSession(gateway))
					{
						DbDataReader reader = null;
						try
						{
							reader = session.Database.ExecuteReader(sql);
							while (reader.Read())
							{
								result.Add(reader.GetString(0));
							}
						}
						finally
						{
							if (reader != null)
							{
								reader.Close();
							}
						}
					}
				}


			}
            return result;
        }
        #endregion
        /// <summary>
        /// Fills the source database list on first popup after a server change; a failed connection
        /// cancels the popup and shows the error.
        /// </summary>
        void cbSourceDatabase_QueryPopUp(object sender, CancelEventArgs e)
        {
            try
            {
                if (!_sourceDatabasesFiled)
                {
                    UseWaitCursor = true;
                    var platform = (DatabaseServerType)cbPlatform.SelectedIndex;
                    string serverName = this.cbSourceServer.Text;
                    // The cached credentials are already empty in Windows-account mode; the index
                    // check here gives the same result.
                    string login = rbSourceLogin.SelectedIndex == 0 ? String.Empty : _sourceLogin;
                    string password = rbSourceLogin.SelectedIndex == 0 ? String.Empty : _sourcePassword;

                    TryConnectDatabase(platform, serverName, "master", null, null, login, password);
                    var databaseNames = GetDocsDatabaseNames(platform, serverName,login, password, 11);
                    this.cbSourceDatabase.Properties.Items.Clear();
                    this.cbSourceDatabase.Properties.Items.AddRange(databaseNames);
                    UseWaitCursor = false;
                    _sourceDatabasesFiled = true;
                }
                e.Cancel = false;
            }
            catch (Exception ex)
            {
                UseWaitCursor = false;
                e.Cancel = true;
                MessageBox.Show(this, Properties.Resources.ErrorConnectToServer + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Same lazy fill for the destination list, filtered to databases in the destination
        /// format.
        /// </summary>
        void cbDestinationDatabase_QueryPopUp(object sender, CancelEventArgs e)
        {
            try
            {
                if (!_destinationDatabasesFiled)
                {
                    UseWaitCursor = true;
                    this.cbDatabase.Properties.Items.Clear();
                    var platform = (DatabaseServerType)cbPlatform.SelectedIndex;
                    string serverName = this.cbServer.Text;
                    string login = rbLogin.SelectedIndex == 0 ? String.Empty : _destinationLogin;
                    string password = rbLogin.SelectedIndex == 0 ? String.Empty : _destinationPassword;
                    TryConnectDatabase(platform, serverName, "master", null, null, login, password);
                    var databaseNames = GetDocsDatabaseNames(platform, serverName, login, password, 12);
                    this.cbDatabase.Properties.Items.Clear();
                    this.cbDatabase.Properties.Items.AddRange(databaseNames);
                    _destinationDatabasesFiled = true;
                    UseWaitCursor = false;
                }

                e.Cancel = false;
            }
            catch (Exception ex)
            {
                UseWaitCursor = false;
                e.Cancel = true;
                MessageBox.Show(this, Properties.Resources.ErrorConnectToServer + ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void cbSourceDatabase_SelectedValueChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Editing the server name drops the database list, so the next popup queries the new
        /// server.
        /// </summary>
        private void cbServer_TextChanged(object sender, EventArgs e)
        {
            _destinationDatabasesFiled = false;
            this.cbDatabase.Properties.Items.Clear();
        }

        private void cbSourceServer_TextChanged(object sender, EventArgs e)
        {
            _sourceDatabasesFiled = false;
            this.cbSourceDatabase.Properties.Items.Clear();
        }

        private void cbCheckNotUniquieObjects_CheckedChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Keeps the document flag and the documents row in step with the checkbox, and with link
        /// expansion on also marks the references linked to the documents base.
        /// </summary>
        private void chkDocImport_CheckedChanged(object sender, EventArgs e)
        {
            _importDocuments = chkDocImport.Checked;
            PutDocToRefList();
            if (chkDocImport.Checked&& _idDocBase !=0)
            {
                if (chExtractLinks.Checked)
                {
                    Cursor = Cursors.WaitCursor;
                    gvRefrences.BeginUpdate();
                    _refrenceList.CheckLinked(_idDocBase, chExtractLinks.Checked, true);
                    gvRefrences.Invalidate();
                    gvRefrences.EndUpdate();
                    Cursor = Cursors.Default;
                }
            }
        }

        #region Designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-generated layout: creates every control and wizard page, fixes the page order,
        /// sets the default values and wires all event handlers used above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraEditors.LabelControl labelControl27;
            DevExpress.XtraEditors.LabelControl labelControl26;
            DevExpress.XtraEditors.LabelControl labelControl25;
            DevExpress.XtraEditors.LabelControl labelControl24;
            DevExpress.XtraEditors.LabelControl labelControl30;
            DevExpress.XtraEditors.LabelControl labelControl31;
            DevExpress.XtraEditors.LabelControl labelControl36;
            DevExpress.XtraEditors.LabelControl labelControl22;
            DevExpress.XtraEditors.LabelControl labelControl23;
            DevExpress.XtraEditors.LabelControl labelControl44;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LegacyForm));
            this.wpComplete = new DevExpress.XtraWizard.CompletionWizardPage();
            this.lcFinishMessage = new DevExpress.XtraEditors.LabelControl();
            this.wpArchvators = new DevExpress.XtraWizard.WizardPage();
            this.panelControl4 = new DevExpress.XtraEditors.PanelControl();
            this.gvArchivators = new DevExpress.XtraGrid.GridControl();
            this.gvArchivatorsView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gсName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gсExtension = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcExtract = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcFullPath = new DevExpress.XtraGrid.Columns.GridColumn();
            this.repositoryItemButtonEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.wpSource = new DevExpress.XtraWizard.WizardPage();
            this.cbSourceDatabase = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cbSourceServer = new DevExpress.XtraEditors.ComboBoxEdit();
            this.teSourcePassword = new DevExpress.XtraEditors.TextEdit();
            this.teSourceUser = new DevExpress.XtraEditors.TextEdit();
            this.rbSourceLogin = new DevExpress.XtraEditors.RadioGroup();
            this.wpRefrences = new DevExpress.XtraWizard.WizardPage();
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.panelControl6 = new DevExpress.XtraEditors.PanelControl();
            this.gvRefrences = new DevExpress.XtraGrid.GridControl();
            this.importedRefrenceListBindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcReferenceImport = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcCaption = new DevExpress.XtraGrid.Columns.GridColumn();
            this.panelControl2 = new DevExpress.XtraEditors.PanelControl();
            this.cbImportArcivesSeparate = new DevExpress.XtraEditors.CheckEdit();
            this.chkDocImport = new DevExpress.XtraEditors.CheckEdit();
            this.panelControl10 = new DevExpress.XtraEditors.PanelControl();
            this.unselectAll = new System.Windows.Forms.Button();
            this.selectAll = new System.Windows.Forms.Button();
            this.wpFileServer = new DevExpress.XtraWizard.WizardPage();
            this.panel2 = new System.Windows.Forms.Panel();
            this.gvFlileServers = new DevExpress.XtraGrid.GridControl();
            this.gvFileServers = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcfileServerName = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gсfileServerAddress = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gсserverPlaceAddress = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gсrealPath = new DevExpress.XtraGrid.Columns.GridColumn();
            this._repositoryItemButtonEdit = new DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit();
            this.label1 = new System.Windows.Forms.Label();
            this.wpOptions = new DevExpress.XtraWizard.WizardPage();
            this.cbCheckNotUniquieObjects = new DevExpress.XtraEditors.CheckEdit();
            this.cbCheckNomenclatureClasses = new DevExpress.XtraEditors.CheckEdit();
            this.chBackupDatabase = new DevExpress.XtraEditors.CheckEdit();
            this.chConvertToLists = new DevExpress.XtraEditors.CheckEdit();
            this.chFileAccess = new DevExpress.XtraEditors.CheckEdit();
            this.chExtractfiles = new DevExpress.XtraEditors.CheckEdit();
            this.chImportObjectAccess = new DevExpress.XtraEditors.CheckEdit();
            this.chImportRefrenceAccess = new DevExpress.XtraEditors.CheckEdit();
            this.chConvertToVarchar = new DevExpress.XtraEditors.CheckEdit();
            this.chFieldNameLeave = new DevExpress.XtraEditors.CheckEdit();
            this.chTablesNameLeave = new DevExpress.XtraEditors.CheckEdit();
            this.chExtractLinks = new DevExpress.XtraEditors.CheckEdit();
            this.wpProcess = new DevExpress.XtraWizard.WizardPage();
            this.panelControl5 = new DevExpress.XtraEditors.PanelControl();
            this.lbOutput = new DevExpress.XtraEditors.ListBoxControl();
            this.cmOutput = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.miCopy = new System.Windows.Forms.ToolStripMenuItem();
            this.panelControl3 = new DevExpress.XtraEditors.PanelControl();
            this.panelControl9 = new DevExpress.XtraEditors.PanelControl();
            this.progressBarControl = new DevExpress.XtraEditors.ProgressBarControl();
            this.panelControl8 = new DevExpress.XtraEditors.PanelControl();
            this.subProcessLabel = new DevExpress.XtraEditors.LabelControl();
            this.panelControl7 = new DevExpress.XtraEditors.PanelControl();
            this.wpDestinationServer = new DevExpress.XtraWizard.WizardPage();
            this.cbDatabase = new DevExpress.XtraEditors.ComboBoxEdit();
            this.beDatabasePath = new DevExpress.XtraEditors.ButtonEdit();
            this.cbServer = new DevExpress.XtraEditors.ComboBoxEdit();
            this.tePassword = new DevExpress.XtraEditors.TextEdit();
            this.teUser = new DevExpress.XtraEditors.TextEdit();
            this.rbLogin = new DevExpress.XtraEditors.RadioGroup();
            this.cbPlatform = new DevExpress.XtraEditors.ComboBoxEdit();
            this.wizardControl = new DevExpress.XtraWizard.WizardControl();
            this.wpSetReferenceConvertToList = new DevExpress.XtraWizard.WizardPage();
            this.gcToList = new DevExpress.XtraGrid.GridControl();
            this.gridView2 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gcListImportCaption = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gcListImportType = new DevExpress.XtraGrid.Columns.GridColumn();
            this.wpSelectArchivesStorage = new DevExpress.XtraWizard.WizardPage();
            this.cSelectArchiveDestination1 = new cSelectArchiveDestination();
            this.lcBuildNumber = new DevExpress.XtraEditors.LabelControl();
            this.importedRefrenceListBindingSource = new System.Windows.Forms.BindingSource(this.components);
            labelControl27 = new DevExpress.XtraEditors.LabelControl();
            labelControl26 = new DevExpress.XtraEditors.LabelControl();
            labelControl25 = new DevExpress.XtraEditors.LabelControl();
            labelControl24 = new DevExpress.XtraEditors.LabelControl();
            labelControl30 = new DevExpress.XtraEditors.LabelControl();
            labelControl31 = new DevExpress.XtraEditors.LabelControl();
            labelControl36 = new DevExpress.XtraEditors.LabelControl();
            labelControl22 = new DevExpress.XtraEditors.LabelControl();
            labelControl23 = new DevExpress.XtraEditors.LabelControl();
            labelControl44 = new DevExpress.XtraEditors.LabelControl();
            this.wpComplete.SuspendLayout();
            this.wpArchvators.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl4)).BeginInit();
            this.panelControl4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gvArchivators)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvArchivatorsView)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemButtonEdit1)).BeginInit();
            this.wpSource.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbSourceDatabase.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSourceServer.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teSourcePassword.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teSourceUser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbSourceLogin.Properties)).BeginInit();
            this.wpRefrences.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl6)).BeginInit();
            this.panelControl6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gvRefrences)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.importedRefrenceListBindingSource1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).BeginInit();
            this.panelControl2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbImportArcivesSeparate.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkDocImport.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl10)).BeginInit();
            this.panelControl10.SuspendLayout();
            this.wpFileServer.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gvFlileServers)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvFileServers)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this._repositoryItemButtonEdit)).BeginInit();
            this.wpOptions.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbCheckNotUniquieObjects.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbCheckNomenclatureClasses.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chBackupDatabase.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chConvertToLists.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chFileAccess.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chExtractfiles.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chImportObjectAccess.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chImportRefrenceAccess.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chConvertToVarchar.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chFieldNameLeave.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chTablesNameLeave.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chExtractLinks.Properties)).BeginInit();
            this.wpProcess.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl5)).BeginInit();
            this.panelControl5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.lbOutput)).BeginInit();
            this.cmOutput.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).BeginInit();
            this.panelControl3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl9)).BeginInit();
            this.panelControl9.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl8)).BeginInit();
            this.panelControl8.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl7)).BeginInit();
            this.wpDestinationServer.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbDatabase.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.beDatabasePath.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbServer.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tePassword.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.teUser.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbLogin.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbPlatform.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl)).BeginInit();
            this.wizardControl.SuspendLayout();
            this.wpSetReferenceConvertToList.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gcToList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView2)).BeginInit();
            this.wpSelectArchivesStorage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.importedRefrenceListBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // labelControl27
            // 
            labelControl27.Location = new System.Drawing.Point(3, 3);
            labelControl27.Name = "labelControl27";
            labelControl27.Size = new System.Drawing.Size(111, 13);
            labelControl27.TabIndex = 0;
            labelControl27.Text = "Сервер &базы данных:";
            // 
            // labelControl26
            // 
            labelControl26.Location = new System.Drawing.Point(3, 29);
            labelControl26.Name = "labelControl26";
            labelControl26.Size = new System.Drawing.Size(67, 13);
            labelControl26.TabIndex = 2;
            labelControl26.Text = "Имя &сервера:";
            // 
            // labelControl25
            // 
            labelControl25.Location = new System.Drawing.Point(25, 118);
            labelControl25.Name = "labelControl25";
            labelControl25.Size = new System.Drawing.Size(97, 13);
            labelControl25.TabIndex = 5;
            labelControl25.Text = "&Имя пользователя:";
            // 
            // labelControl24
            // 
            labelControl24.Location = new System.Drawing.Point(25, 144);
            labelControl24.Name = "labelControl24";
            labelControl24.Size = new System.Drawing.Size(41, 13);
            labelControl24.TabIndex = 7;
            labelControl24.Text = "&Пароль:";
            // 
            // labelControl30
            // 
            labelControl30.Location = new System.Drawing.Point(25, 170);
            labelControl30.Name = "labelControl30";
            labelControl30.Size = new System.Drawing.Size(69, 13);
            labelControl30.TabIndex = 9;
            labelControl30.Text = "&База данных:";
            // 
            // labelControl31
            // 
            labelControl31.Location = new System.Drawing.Point(25, 193);
            labelControl31.Name = "labelControl31";
            labelControl31.Size = new System.Drawing.Size(160, 13);
            labelControl31.TabIndex = 11;
            labelControl31.Text = "&Папка для временных файлов :";
            // 
            // labelControl36
            // 
            labelControl36.Appearance.BackColor = System.Drawing.Color.Transparent;
            labelControl36.Location = new System.Drawing.Point(25, 144);
            labelControl36.Name = "labelControl36";
            labelControl36.Size = new System.Drawing.Size(69, 13);
            labelControl36.TabIndex = 18;
            labelControl36.Text = "&База данных:";
            // 
            // labelControl22
            // 
            labelControl22.Appearance.BackColor = System.Drawing.Color.Transparent;
            labelControl22.Location = new System.Drawing.Point(25, 118);
            labelControl22.Name = "labelControl22";
            labelControl22.Size = new System.Drawing.Size(41, 13);
            labelControl22.TabIndex = 16;
            labelControl22.Text = "&Пароль:";
            // 
            // labelControl23
            // 
            labelControl23.Appearance.BackColor = System.Drawing.Color.Transparent;
            labelControl23.Location = new System.Drawing.Point(25, 92);
            labelControl23.Name = "labelControl23";
            labelControl23.Size = new System.Drawing.Size(97, 13);
            labelControl23.TabIndex = 14;
            labelControl23.Text = "&Имя пользователя:";
            // 
            // labelControl44
            // 
            labelControl44.Appearance.BackColor = System.Drawing.Color.Transparent;
            labelControl44.Location = new System.Drawing.Point(3, 3);
            labelControl44.Name = "labelControl44";
            labelControl44.Size = new System.Drawing.Size(67, 13);
            labelControl44.TabIndex = 11;
            labelControl44.Text = "Имя &сервера:";
            // 
            // wpComplete
            // 
            this.wpComplete.AllowBack = false;
            this.wpComplete.Controls.Add(this.lcFinishMessage);
            this.wpComplete.Name = "wpComplete";
            this.wpComplete.Size = new System.Drawing.Size(541, 269);
            // 
            // lcFinishMessage
            // 
            this.lcFinishMessage.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.Vertical;
            this.lcFinishMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lcFinishMessage.Location = new System.Drawing.Point(0, 0);
            this.lcFinishMessage.Name = "lcFinishMessage";
            this.lcFinishMessage.Size = new System.Drawing.Size(541, 13);
            this.lcFinishMessage.TabIndex = 5;
            this.lcFinishMessage.Text = "Message";
            // 
            // wpArchvators
            // 
            this.wpArchvators.Controls.Add(this.panelControl4);
            this.wpArchvators.DescriptionText = "Введите пути к установленным архиваторам и выберите обрабатываемые";
            this.wpArchvators.Name = "wpArchvators";
            this.wpArchvators.Size = new System.Drawing.Size(541, 269);
            this.wpArchvators.Text = "Настройки архиваторов для импорта архивированных файлов.Введите пути к установленным архиваторам и выберите обрабатываемые.";
            this.wpArchvators.Visible = false;
            // 
            // panelControl4
            // 
            this.panelControl4.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl4.Controls.Add(this.gvArchivators);
            this.panelControl4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl4.Location = new System.Drawing.Point(0, 0);
            this.panelControl4.Name = "panelControl4";
            this.panelControl4.Size = new System.Drawing.Size(541, 269);
            this.panelControl4.TabIndex = 47;
            // 
            // gvArchivators
            // 
            this.gvArchivators.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gvArchivators.Location = new System.Drawing.Point(0, 0);
            this.gvArchivators.MainView = this.gvArchivatorsView;
            this.gvArchivators.Name = "gvArchivators";
            this.gvArchivators.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemButtonEdit1});
            this.gvArchivators.Size = new System.Drawing.Size(541, 269);
            this.gvArchivators.TabIndex = 44;
            this.gvArchivators.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvArchivatorsView});
            // 
            // gvArchivatorsView
            // 
            this.gvArchivatorsView.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gсName,
            this.gсExtension,
            this.gcExtract,
            this.gcFullPath});
            this.gvArchivatorsView.GridControl = this.gvArchivators;
            this.gvArchivatorsView.Name = "gvArchivatorsView";
            this.gvArchivatorsView.OptionsView.ShowGroupExpandCollapseButtons = false;
            this.gvArchivatorsView.OptionsView.ShowGroupPanel = false;
            // 
            // gсName
            // 
            this.gсName.Caption = "Наименование";
            this.gсName.FieldName = "name";
            this.gсName.Name = "gсName";
            this.gсName.OptionsColumn.AllowEdit = false;
            this.gсName.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.gсName.Visible = true;
            this.gсName.VisibleIndex = 1;
            // 
            // gсExtension
            // 
            this.gсExtension.Caption = "Расширение";
            this.gсExtension.FieldName = "extension";
            this.gсExtension.Name = "gсExtension";
            this.gсExtension.OptionsColumn.AllowEdit = false;
            this.gсExtension.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.gсExtension.Visible = true;
            this.gсExtension.VisibleIndex = 2;
            // 
            // gcExtract
            // 
            this.gcExtract.Caption = "Разворачивать";
            this.gcExtract.FieldName = "extract";
            this.gcExtract.Name = "gcExtract";
            this.gcExtract.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.gcExtract.Visible = true;
            this.gcExtract.VisibleIndex = 0;
            // 
            // gcFullPath
            // 
            this.gcFullPath.Caption = "Путь к архиватору";
            this.gcFullPath.ColumnEdit = this.repositoryItemButtonEdit1;
            this.gcFullPath.FieldName = "fullPath";
            this.gcFullPath.Name = "gcFullPath";
            this.gcFullPath.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.gcFullPath.Visible = true;
            this.gcFullPath.VisibleIndex = 3;
            // 
            // repositoryItemButtonEdit1
            // 
            this.repositoryItemButtonEdit1.AutoHeight = false;
            this.repositoryItemButtonEdit1.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.repositoryItemButtonEdit1.Name = "repositoryItemButtonEdit1";
            this.repositoryItemButtonEdit1.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.repositoryItemButtonEdit1_ButtonClick);
            // 
            // wpSource
            // 
            this.wpSource.Controls.Add(this.cbSourceDatabase);
            this.wpSource.Controls.Add(labelControl36);
            this.wpSource.Controls.Add(this.cbSourceServer);
            this.wpSource.Controls.Add(labelControl22);
            this.wpSource.Controls.Add(this.teSourcePassword);
            this.wpSource.Controls.Add(labelControl23);
            this.wpSource.Controls.Add(this.teSourceUser);
            this.wpSource.Controls.Add(this.rbSourceLogin);
            this.wpSource.Controls.Add(labelControl44);
            this.wpSource.Name = "wpSource";
            this.wpSource.Size = new System.Drawing.Size(541, 269);
            this.wpSource.Text = "Источник данных (Сервер T-FLEX DOCs 11)";
            // 
            // cbSourceDatabase
            // 
            this.cbSourceDatabase.EditValue = "TFLEXSERVER";
            this.cbSourceDatabase.Location = new System.Drawing.Point(178, 141);
            this.cbSourceDatabase.Name = "cbSourceDatabase";
            this.cbSourceDatabase.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.cbSourceDatabase.Properties.Appearance.Options.UseBackColor = true;
            this.cbSourceDatabase.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbSourceDatabase.Size = new System.Drawing.Size(213, 20);
            this.cbSourceDatabase.TabIndex = 19;
            this.cbSourceDatabase.SelectedValueChanged += new System.EventHandler(this.cbSourceDatabase_SelectedValueChanged);
            this.cbSourceDatabase.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbSourceDatabase_QueryPopUp);
            // 
            // cbSourceServer
            // 
            this.cbSourceServer.Location = new System.Drawing.Point(178, 0);
            this.cbSourceServer.Name = "cbSourceServer";
            this.cbSourceServer.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.cbSourceServer.Properties.Appearance.Options.UseBackColor = true;
            this.cbSourceServer.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbSourceServer.Size = new System.Drawing.Size(213, 20);
            this.cbSourceServer.TabIndex = 12;
            this.cbSourceServer.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbSourceServer_QueryPopUp);
            this.cbSourceServer.TextChanged += new System.EventHandler(this.cbSourceServer_TextChanged);
            // 
            // teSourcePassword
            // 
            this.teSourcePassword.Enabled = false;
            this.teSourcePassword.Location = new System.Drawing.Point(178, 115);
            this.teSourcePassword.Name = "teSourcePassword";
            this.teSourcePassword.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.teSourcePassword.Properties.Appearance.Options.UseBackColor = true;
            this.teSourcePassword.Properties.PasswordChar = '*';
            this.teSourcePassword.Size = new System.Drawing.Size(213, 20);
            this.teSourcePassword.TabIndex = 17;
            this.teSourcePassword.EditValueChanged += new System.EventHandler(this.teSourcePassword_EditValueChanged);
            // 
            // teSourceUser
            // 
            this.teSourceUser.EditValue = "sa";
            this.teSourceUser.Enabled = false;
            this.teSourceUser.Location = new System.Drawing.Point(178, 89);
            this.teSourceUser.Name = "teSourceUser";
            this.teSourceUser.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.teSourceUser.Properties.Appearance.Options.UseBackColor = true;
            this.teSourceUser.Size = new System.Drawing.Size(213, 20);
            this.teSourceUser.TabIndex = 15;
            this.teSourceUser.EditValueChanged += new System.EventHandler(this.teSourceUser_EditValueChanged);
            // 
            // rbSourceLogin
            // 
            this.rbSourceLogin.Location = new System.Drawing.Point(3, 26);
            this.rbSourceLogin.Name = "rbSourceLogin";
            this.rbSourceLogin.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.rbSourceLogin.Properties.Appearance.Options.UseBackColor = true;
            this.rbSourceLogin.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.rbSourceLogin.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Использовать &учётную запись Windows"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Использовать учётную &запись сервера")});
            this.rbSourceLogin.Size = new System.Drawing.Size(388, 61);
            this.rbSourceLogin.TabIndex = 13;
            this.rbSourceLogin.SelectedIndexChanged += new System.EventHandler(this.rbSourceLogin_SelectedIndexChanged);
            this.rbSourceLogin.EditValueChanged += new System.EventHandler(this.rbSourceLogin_SelectedIndexChanged);
            // 
            // wpRefrences
            // 
            this.wpRefrences.Controls.Add(this.panelControl1);
            this.wpRefrences.Name = "wpRefrences";
            this.wpRefrences.Size = new System.Drawing.Size(541, 269);
            this.wpRefrences.Text = "Выбор справочников";
            // 
            // panelControl1
            // 
            this.panelControl1.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.panelControl1.Appearance.Options.UseBackColor = true;
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.panelControl6);
            this.panelControl1.Controls.Add(this.panelControl2);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(541, 269);
            this.panelControl1.TabIndex = 0;
            // 
            // panelControl6
            // 
            this.panelControl6.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl6.Controls.Add(this.gvRefrences);
            this.panelControl6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl6.Location = new System.Drawing.Point(0, 0);
            this.panelControl6.Name = "panelControl6";
            this.panelControl6.Size = new System.Drawing.Size(541, 217);
            this.panelControl6.TabIndex = 37;
            // 
            // gvRefrences
            // 
            this.gvRefrences.DataSource = this.importedRefrenceListBindingSource1;
            this.gvRefrences.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gvRefrences.Location = new System.Drawing.Point(0, 0);
            this.gvRefrences.MainView = this.gridView1;
            this.gvRefrences.Name = "gvRefrences";
            this.gvRefrences.Size = new System.Drawing.Size(541, 217);
            this.gvRefrences.TabIndex = 0;
            this.gvRefrences.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // importedRefrenceListBindingSource1
            // 
            this.importedRefrenceListBindingSource1.DataSource = typeof(ImportedRefrenceList);
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcReferenceImport,
            this.gcCaption});
            this.gridView1.GridControl = this.gvRefrences;
            this.gridView1.OptionsView.GroupFooterShowMode = DevExpress.XtraGrid.Views.Grid.GroupFooterShowMode.Hidden;
            this.gridView1.Name = "gridView1";
            this.gridView1.OptionsView.ShowGroupExpandCollapseButtons = false;
            this.gridView1.OptionsView.ShowGroupPanel = false;
            this.gridView1.RowUpdated += new DevExpress.XtraGrid.Views.Base.RowObjectEventHandler(this.gridView1_RowUpdated);
            // 
            // gcReferenceImport
            // 
            this.gcReferenceImport.Caption = "Импортировать";
            this.gcReferenceImport.FieldName = "import";
            this.gcReferenceImport.Name = "gcReferenceImport";
            this.gcReferenceImport.Visible = true;
            this.gcReferenceImport.VisibleIndex = 0;
            this.gcReferenceImport.Width = 25;
            // 
            // gcCaption
            // 
            this.gcCaption.Caption = "Справочник";
            this.gcCaption.FieldName = "caption";
            this.gcCaption.Name = "gcCaption";
            this.gcCaption.OptionsColumn.AllowEdit = false;
            this.gcCaption.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gcCaption.OptionsColumn.ReadOnly = true;
            this.gcCaption.Visible = true;
            this.gcCaption.VisibleIndex = 1;
            this.gcCaption.Width = 375;
            // 
            // panelControl2
            // 
            this.panelControl2.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.panelControl2.Appearance.Options.UseBackColor = true;
            this.panelControl2.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl2.Controls.Add(this.cbImportArcivesSeparate);
            this.panelControl2.Controls.Add(this.chkDocImport);
            this.panelControl2.Controls.Add(this.panelControl10);
            this.panelControl2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl2.Location = new System.Drawing.Point(0, 217);
            this.panelControl2.Name = "panelControl2";
            this.panelControl2.Size = new System.Drawing.Size(541, 52);
            this.panelControl2.TabIndex = 35;
            // 
            // cbImportArcivesSeparate
            // 
            this.cbImportArcivesSeparate.Location = new System.Drawing.Point(13, 27);
            this.cbImportArcivesSeparate.Name = "cbImportArcivesSeparate";
            this.cbImportArcivesSeparate.Properties.AutoWidth = true;
            this.cbImportArcivesSeparate.Properties.Caption = "Импортировать архивы в отдельные справочники";
            this.cbImportArcivesSeparate.Size = new System.Drawing.Size(280, 19);
            this.cbImportArcivesSeparate.TabIndex = 37;
            this.cbImportArcivesSeparate.Visible = false;
            // 
            // chkDocImport
            // 
            this.chkDocImport.Location = new System.Drawing.Point(13, 4);
            this.chkDocImport.Name = "chkDocImport";
            this.chkDocImport.Properties.Caption = "Импортировать документы";
            this.chkDocImport.Size = new System.Drawing.Size(239, 19);
            this.chkDocImport.TabIndex = 36;
            this.chkDocImport.CheckedChanged += new System.EventHandler(this.chkDocImport_CheckedChanged);
            // 
            // panelControl10
            // 
            this.panelControl10.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl10.Controls.Add(this.unselectAll);
            this.panelControl10.Controls.Add(this.selectAll);
            this.panelControl10.Dock = System.Windows.Forms.DockStyle.Right;
            this.panelControl10.Location = new System.Drawing.Point(328, 0);
            this.panelControl10.Name = "panelControl10";
            this.panelControl10.Size = new System.Drawing.Size(213, 52);
            this.panelControl10.TabIndex = 38;
            // 
            // unselectAll
            // 
            this.unselectAll.Location = new System.Drawing.Point(3, 12);
            this.unselectAll.Name = "unselectAll";
            this.unselectAll.Size = new System.Drawing.Size(100, 28);
            this.unselectAll.TabIndex = 39;
            this.unselectAll.Text = "Очистить";
            this.unselectAll.UseVisualStyleBackColor = true;
            this.unselectAll.Click += new System.EventHandler(this.unselectAll_Click);
            // 
            // selectAll
            // 
            this.selectAll.Location = new System.Drawing.Point(109, 12);
            this.selectAll.Name = "selectAll";
            this.selectAll.Size = new System.Drawing.Size(100, 28);
            this.selectAll.TabIndex = 40;
            this.selectAll.Text = "Выбрать все";
            this.selectAll.UseVisualStyleBackColor = true;
            this.selectAll.Click += new System.EventHandler(this.selectAll_Click);
            // 
            // wpFileServer
            // 
            this.wpFileServer.Controls.Add(this.panel2);
            this.wpFileServer.Controls.Add(this.label1);
            this.wpFileServer.DescriptionText = "В параметр \"realPath\" необходимо ввести реальный путь к файловым хранилищам T-FLEX DOCs 11. Если диски файловых серверов недоступны, их необходимо присоединить к этому компьютеру.";
            this.wpFileServer.Name = "wpFileServer";
            this.wpFileServer.Size = new System.Drawing.Size(541, 269);
            this.wpFileServer.Text = "Разделы сервера файлов.";
            this.wpFileServer.Visible = false;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.gvFlileServers);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 49);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(541, 220);
            this.panel2.TabIndex = 29;
            // 
            // gvFlileServers
            // 
            this.gvFlileServers.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gvFlileServers.Location = new System.Drawing.Point(0, 0);
            this.gvFlileServers.MainView = this.gvFileServers;
            this.gvFlileServers.Name = "gvFlileServers";
            this.gvFlileServers.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this._repositoryItemButtonEdit});
            this.gvFlileServers.Size = new System.Drawing.Size(541, 220);
            this.gvFlileServers.TabIndex = 28;
            this.gvFlileServers.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gvFileServers});
            // 
            // gvFileServers
            // 
            this.gvFileServers.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcfileServerName,
            this.gсfileServerAddress,
            this.gсserverPlaceAddress,
            this.gсrealPath});
            this.gvFileServers.GridControl = this.gvFlileServers;
            this.gvFileServers.Name = "gvFileServers";
            this.gvFileServers.OptionsBehavior.AllowAddRows = DevExpress.Utils.DefaultBoolean.False;
            this.gvFileServers.OptionsBehavior.AllowDeleteRows = DevExpress.Utils.DefaultBoolean.False;
            this.gvFileServers.OptionsCustomization.AllowFilter = false;
            this.gvFileServers.OptionsCustomization.AllowGroup = false;
            this.gvFileServers.OptionsCustomization.AllowQuickHideColumns = false;
            this.gvFileServers.OptionsCustomization.AllowRowSizing = true;
            this.gvFileServers.OptionsLayout.Columns.AddNewColumns = false;
            this.gvFileServers.OptionsLayout.Columns.RemoveOldColumns = false;
            this.gvFileServers.OptionsView.ShowGroupExpandCollapseButtons = false;
            this.gvFileServers.OptionsView.ShowGroupPanel = false;
            // 
            // gcfileServerName
            // 
            this.gcfileServerName.Caption = "Файловый сервер";
            this.gcfileServerName.FieldName = "fileServerName";
            this.gcfileServerName.Name = "gcfileServerName";
            this.gcfileServerName.OptionsColumn.AllowEdit = false;
            this.gcfileServerName.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.gcfileServerName.Visible = true;
            this.gcfileServerName.VisibleIndex = 0;
            // 
            // gсfileServerAddress
            // 
            this.gсfileServerAddress.Caption = "Адрес файл-сервера";
            this.gсfileServerAddress.FieldName = "fileServerAddress";
            this.gсfileServerAddress.Name = "gсfileServerAddress";
            this.gсfileServerAddress.OptionsColumn.AllowEdit = false;
            this.gсfileServerAddress.OptionsColumn.AllowFocus = false;
            this.gсfileServerAddress.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.gсfileServerAddress.Visible = true;
            this.gсfileServerAddress.VisibleIndex = 1;
            // 
            // gсserverPlaceAddress
            // 
            this.gсserverPlaceAddress.Caption = "Раздел файлового сервера";
            this.gсserverPlaceAddress.FieldName = "serverPlaceAddress";
            this.gсserverPlaceAddress.Name = "gсserverPlaceAddress";
            this.gсserverPlaceAddress.OptionsColumn.AllowEdit = false;
            this.gсserverPlaceAddress.OptionsColumn.AllowFocus = false;
            this.gсserverPlaceAddress.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.gсserverPlaceAddress.Visible = true;
            this.gсserverPlaceAddress.VisibleIndex = 2;
            // 
            // gсrealPath
            // 
            this.gсrealPath.Caption = "Локальный путь";
            this.gсrealPath.ColumnEdit = this._repositoryItemButtonEdit;
            this.gсrealPath.FieldName = "realPath";
            this.gсrealPath.Name = "gсrealPath";
            this.gсrealPath.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.gсrealPath.Visible = true;
            this.gсrealPath.VisibleIndex = 3;
            // 
            // _repositoryItemButtonEdit
            // 
            this._repositoryItemButtonEdit.AutoHeight = false;
            this._repositoryItemButtonEdit.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this._repositoryItemButtonEdit.Name = "_repositoryItemButtonEdit";
            this._repositoryItemButtonEdit.ButtonClick += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this._repositoryItemButtonEdit_ButtonClick);
            // 
            // label1
            // 
            this.label1.BackColor = System.Drawing.SystemColors.Info;
            this.label1.Dock = System.Windows.Forms.DockStyle.Top;
            this.label1.Location = new System.Drawing.Point(0, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(541, 49);
            this.label1.TabIndex = 28;
            this.label1.Text = resources.GetString("label1.Text");
            // 
            // wpOptions
            // 
            this.wpOptions.Controls.Add(this.cbCheckNotUniquieObjects);
            this.wpOptions.Controls.Add(this.cbCheckNomenclatureClasses);
            this.wpOptions.Controls.Add(this.chBackupDatabase);
            this.wpOptions.Controls.Add(this.chConvertToLists);
            this.wpOptions.Controls.Add(this.chFileAccess);
            this.wpOptions.Controls.Add(this.chExtractfiles);
            this.wpOptions.Controls.Add(this.chImportObjectAccess);
            this.wpOptions.Controls.Add(this.chImportRefrenceAccess);
            this.wpOptions.Controls.Add(this.chConvertToVarchar);
            this.wpOptions.Controls.Add(this.chFieldNameLeave);
            this.wpOptions.Controls.Add(this.chTablesNameLeave);
            this.wpOptions.Controls.Add(this.chExtractLinks);
            this.wpOptions.Name = "wpOptions";
            this.wpOptions.Size = new System.Drawing.Size(541, 269);
            this.wpOptions.Text = "Настройка параметров импорта";
            // 
            // cbCheckNotUniquieObjects
            // 
            this.cbCheckNotUniquieObjects.EditValue = true;
            this.cbCheckNotUniquieObjects.Location = new System.Drawing.Point(12, 245);
            this.cbCheckNotUniquieObjects.Name = "cbCheckNotUniquieObjects";
            this.cbCheckNotUniquieObjects.Properties.AutoWidth = true;
            this.cbCheckNotUniquieObjects.Properties.Caption = "Проверять наличие неуникальных объектов в источнике данных";
            this.cbCheckNotUniquieObjects.Size = new System.Drawing.Size(359, 19);
            this.cbCheckNotUniquieObjects.TabIndex = 11;
            this.cbCheckNotUniquieObjects.CheckedChanged += new System.EventHandler(this.cbCheckNotUniquieObjects_CheckedChanged);
            // 
            // cbCheckNomenclatureClasses
            // 
            this.cbCheckNomenclatureClasses.EditValue = true;
            this.cbCheckNomenclatureClasses.Location = new System.Drawing.Point(12, 222);
            this.cbCheckNomenclatureClasses.Name = "cbCheckNomenclatureClasses";
            this.cbCheckNomenclatureClasses.Properties.AutoWidth = true;
            this.cbCheckNomenclatureClasses.Properties.Caption = "Проверять настройки типов в номенклатуре и справочниках документов";
            this.cbCheckNomenclatureClasses.Size = new System.Drawing.Size(398, 19);
            this.cbCheckNomenclatureClasses.TabIndex = 10;
            // 
            // chBackupDatabase
            // 
            this.chBackupDatabase.EditValue = true;
            this.chBackupDatabase.Location = new System.Drawing.Point(12, 3);
            this.chBackupDatabase.Name = "chBackupDatabase";
            this.chBackupDatabase.Properties.AutoWidth = true;
            this.chBackupDatabase.Properties.Caption = "Выполнять резервное копирование/восстановление базы данных";
            this.chBackupDatabase.Size = new System.Drawing.Size(360, 19);
            this.chBackupDatabase.TabIndex = 0;
            // 
            // chConvertToLists
            // 
            this.chConvertToLists.EditValue = true;
            this.chConvertToLists.Location = new System.Drawing.Point(12, 199);
            this.chConvertToLists.Name = "chConvertToLists";
            this.chConvertToLists.Properties.AutoWidth = true;
            this.chConvertToLists.Properties.Caption = "Преобразовывать подстановки в списки (по возможности)";
            this.chConvertToLists.Size = new System.Drawing.Size(322, 19);
            this.chConvertToLists.TabIndex = 9;
            // 
            // chFileAccess
            // 
            this.chFileAccess.Location = new System.Drawing.Point(12, 89);
            this.chFileAccess.Name = "chFileAccess";
            this.chFileAccess.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.chFileAccess.Properties.Appearance.Options.UseBackColor = true;
            this.chFileAccess.Properties.AutoWidth = true;
            this.chFileAccess.Properties.Caption = "Импортировать доступ на файлы";
            this.chFileAccess.Size = new System.Drawing.Size(193, 19);
            this.chFileAccess.TabIndex = 4;
            // 
            // chExtractfiles
            // 
            this.chExtractfiles.Location = new System.Drawing.Point(12, 153);
            this.chExtractfiles.Name = "chExtractfiles";
            this.chExtractfiles.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.chExtractfiles.Properties.Appearance.Options.UseBackColor = true;
            this.chExtractfiles.Properties.AutoWidth = true;
            this.chExtractfiles.Properties.Caption = "Извлекать файлы из архивов";
            this.chExtractfiles.Size = new System.Drawing.Size(173, 19);
            this.chExtractfiles.TabIndex = 7;
            // 
            // chImportObjectAccess
            // 
            this.chImportObjectAccess.Location = new System.Drawing.Point(12, 68);
            this.chImportObjectAccess.Name = "chImportObjectAccess";
            this.chImportObjectAccess.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.chImportObjectAccess.Properties.Appearance.Options.UseBackColor = true;
            this.chImportObjectAccess.Properties.AutoWidth = true;
            this.chImportObjectAccess.Properties.Caption = "Импортировать доступ на объекты";
            this.chImportObjectAccess.Size = new System.Drawing.Size(204, 19);
            this.chImportObjectAccess.TabIndex = 3;
            // 
            // chImportRefrenceAccess
            // 
            this.chImportRefrenceAccess.EditValue = true;
            this.chImportRefrenceAccess.Location = new System.Drawing.Point(12, 47);
            this.chImportRefrenceAccess.Name = "chImportRefrenceAccess";
            this.chImportRefrenceAccess.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.chImportRefrenceAccess.Properties.Appearance.Options.UseBackColor = true;
            this.chImportRefrenceAccess.Properties.AutoWidth = true;
            this.chImportRefrenceAccess.Properties.Caption = "Импортировать доступ на справочники";
            this.chImportRefrenceAccess.Size = new System.Drawing.Size(224, 19);
            this.chImportRefrenceAccess.TabIndex = 2;
            // 
            // chConvertToVarchar
            // 
            this.chConvertToVarchar.EditValue = true;
            this.chConvertToVarchar.Location = new System.Drawing.Point(12, 24);
            this.chConvertToVarchar.Name = "chConvertToVarchar";
            this.chConvertToVarchar.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.chConvertToVarchar.Properties.Appearance.Options.UseBackColor = true;
            this.chConvertToVarchar.Properties.AutoWidth = true;
            this.chConvertToVarchar.Properties.Caption = "Преобразовывать тип поля из ANSI в Unicode";
            this.chConvertToVarchar.Size = new System.Drawing.Size(254, 19);
            this.chConvertToVarchar.TabIndex = 1;
            // 
            // chFieldNameLeave
            // 
            this.chFieldNameLeave.EditValue = true;
            this.chFieldNameLeave.Location = new System.Drawing.Point(12, 130);
            this.chFieldNameLeave.Name = "chFieldNameLeave";
            this.chFieldNameLeave.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.chFieldNameLeave.Properties.Appearance.Options.UseBackColor = true;
            this.chFieldNameLeave.Properties.AutoWidth = true;
            this.chFieldNameLeave.Properties.Caption = "Сохранять имена полей";
            this.chFieldNameLeave.Size = new System.Drawing.Size(144, 19);
            this.chFieldNameLeave.TabIndex = 6;
            // 
            // chTablesNameLeave
            // 
            this.chTablesNameLeave.Location = new System.Drawing.Point(12, 110);
            this.chTablesNameLeave.Name = "chTablesNameLeave";
            this.chTablesNameLeave.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.chTablesNameLeave.Properties.Appearance.Options.UseBackColor = true;
            this.chTablesNameLeave.Properties.AutoWidth = true;
            this.chTablesNameLeave.Properties.Caption = "Сохранять имена таблиц";
            this.chTablesNameLeave.Size = new System.Drawing.Size(150, 19);
            this.chTablesNameLeave.TabIndex = 5;
            // 
            // chExtractLinks
            // 
            this.chExtractLinks.EditValue = true;
            this.chExtractLinks.Location = new System.Drawing.Point(12, 177);
            this.chExtractLinks.Name = "chExtractLinks";
            this.chExtractLinks.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.chExtractLinks.Properties.Appearance.Options.UseBackColor = true;
            this.chExtractLinks.Properties.AutoWidth = true;
            this.chExtractLinks.Properties.Caption = "Разворачивать связи";
            this.chExtractLinks.Size = new System.Drawing.Size(131, 19);
            this.chExtractLinks.TabIndex = 8;
            // 
            // wpProcess
            // 
            this.wpProcess.AllowBack = false;
            this.wpProcess.AllowNext = false;
            this.wpProcess.Controls.Add(this.panelControl5);
            this.wpProcess.Controls.Add(this.panelControl3);
            this.wpProcess.Name = "wpProcess";
            this.wpProcess.Size = new System.Drawing.Size(541, 269);
            this.wpProcess.Text = "Выполнение";
            // 
            // panelControl5
            // 
            this.panelControl5.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.panelControl5.Appearance.Options.UseBackColor = true;
            this.panelControl5.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl5.Controls.Add(this.lbOutput);
            this.panelControl5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl5.Location = new System.Drawing.Point(0, 0);
            this.panelControl5.Name = "panelControl5";
            this.panelControl5.Size = new System.Drawing.Size(541, 212);
            this.panelControl5.TabIndex = 10;
            // 
            // lbOutput
            // 
            this.lbOutput.ContextMenuStrip = this.cmOutput;
            this.lbOutput.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbOutput.HorizontalScrollbar = true;
            this.lbOutput.Location = new System.Drawing.Point(0, 0);
            this.lbOutput.Name = "lbOutput";
            this.lbOutput.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.lbOutput.Size = new System.Drawing.Size(541, 212);
            this.lbOutput.TabIndex = 0;
            // 
            // cmOutput
            // 
            this.cmOutput.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miCopy});
            this.cmOutput.Name = "cmOutput";
            this.cmOutput.Size = new System.Drawing.Size(147, 26);
            // 
            // miCopy
            // 
            this.miCopy.Name = "miCopy";
            this.miCopy.Size = new System.Drawing.Size(146, 22);
            this.miCopy.Text = "&Копировать";
            this.miCopy.Click += new System.EventHandler(this.miCopy_Click);
            // 
            // panelControl3
            // 
            this.panelControl3.Appearance.BackColor = System.Drawing.SystemColors.Window;
            this.panelControl3.Appearance.Options.UseBackColor = true;
            this.panelControl3.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl3.Controls.Add(this.panelControl9);
            this.panelControl3.Controls.Add(this.panelControl8);
            this.panelControl3.Controls.Add(this.panelControl7);
            this.panelControl3.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl3.Location = new System.Drawing.Point(0, 212);
            this.panelControl3.Name = "panelControl3";
            this.panelControl3.Size = new System.Drawing.Size(541, 57);
            this.panelControl3.TabIndex = 0;
            // 
            // panelControl9
            // 
            this.panelControl9.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl9.Controls.Add(this.progressBarControl);
            this.panelControl9.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl9.Location = new System.Drawing.Point(0, 10);
            this.panelControl9.Name = "panelControl9";
            this.panelControl9.Size = new System.Drawing.Size(541, 21);
            this.panelControl9.TabIndex = 3;
            // 
            // progressBarControl
            // 
            this.progressBarControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progressBarControl.Location = new System.Drawing.Point(0, 0);
            this.progressBarControl.Name = "progressBarControl";
            this.progressBarControl.Size = new System.Drawing.Size(541, 21);
            this.progressBarControl.TabIndex = 1;
            // 
            // panelControl8
            // 
            this.panelControl8.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl8.Controls.Add(this.subProcessLabel);
            this.panelControl8.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panelControl8.Location = new System.Drawing.Point(0, 31);
            this.panelControl8.Name = "panelControl8";
            this.panelControl8.Size = new System.Drawing.Size(541, 26);
            this.panelControl8.TabIndex = 2;
            // 
            // subProcessLabel
            // 
            this.subProcessLabel.Location = new System.Drawing.Point(4, 9);
            this.subProcessLabel.Name = "subProcessLabel";
            this.subProcessLabel.Size = new System.Drawing.Size(79, 13);
            this.subProcessLabel.TabIndex = 0;
            this.subProcessLabel.Text = "subProcessLabel";
            this.subProcessLabel.Visible = false;
            // 
            // panelControl7
            // 
            this.panelControl7.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl7.Dock = System.Windows.Forms.DockStyle.Top;
            this.panelControl7.Location = new System.Drawing.Point(0, 0);
            this.panelControl7.Name = "panelControl7";
            this.panelControl7.Size = new System.Drawing.Size(541, 10);
            this.panelControl7.TabIndex = 1;
            // 
            // wpDestinationServer
            // 
            this.wpDestinationServer.Controls.Add(this.cbDatabase);
            this.wpDestinationServer.Controls.Add(labelControl30);
            this.wpDestinationServer.Controls.Add(labelControl31);
            this.wpDestinationServer.Controls.Add(this.beDatabasePath);
            this.wpDestinationServer.Controls.Add(this.cbServer);
            this.wpDestinationServer.Controls.Add(labelControl24);
            this.wpDestinationServer.Controls.Add(this.tePassword);
            this.wpDestinationServer.Controls.Add(labelControl25);
            this.wpDestinationServer.Controls.Add(this.teUser);
            this.wpDestinationServer.Controls.Add(this.rbLogin);
            this.wpDestinationServer.Controls.Add(labelControl26);
            this.wpDestinationServer.Controls.Add(labelControl27);
            this.wpDestinationServer.Controls.Add(this.cbPlatform);
            this.wpDestinationServer.Name = "wpDestinationServer";
            this.wpDestinationServer.Size = new System.Drawing.Size(541, 269);
            this.wpDestinationServer.Text = "Сервер-приемник базы данных";
            // 
            // cbDatabase
            // 
            this.cbDatabase.EditValue = "SelroLiaDOCs";
            this.cbDatabase.Location = new System.Drawing.Point(178, 167);
            this.cbDatabase.Name = "cbDatabase";
            this.cbDatabase.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbDatabase.Size = new System.Drawing.Size(213, 20);
            this.cbDatabase.TabIndex = 10;
            this.cbDatabase.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbDestinationDatabase_QueryPopUp);
            // 
            // beDatabasePath
            // 
            this.beDatabasePath.Location = new System.Drawing.Point(25, 212);
            this.beDatabasePath.Name = "beDatabasePath";
            this.beDatabasePath.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton()});
            this.beDatabasePath.Size = new System.Drawing.Size(488, 20);
            this.beDatabasePath.TabIndex = 12;
            this.beDatabasePath.ButtonPressed += new DevExpress.XtraEditors.Controls.ButtonPressedEventHandler(this.beDatabasePath_ButtonPressed);
            this.beDatabasePath.EditValueChanged += new System.EventHandler(this.beDatabasePath_EditValueChanged);
            // 
            // cbServer
            // 
            this.cbServer.Location = new System.Drawing.Point(178, 26);
            this.cbServer.Name = "cbServer";
            this.cbServer.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbServer.Size = new System.Drawing.Size(213, 20);
            this.cbServer.TabIndex = 3;
            this.cbServer.QueryPopUp += new System.ComponentModel.CancelEventHandler(this.cbServer_QueryPopUp);
            this.cbServer.TextChanged += new System.EventHandler(this.cbServer_TextChanged);
            // 
            // tePassword
            // 
            this.tePassword.Enabled = false;
            this.tePassword.Location = new System.Drawing.Point(178, 141);
            this.tePassword.Name = "tePassword";
            this.tePassword.Properties.PasswordChar = '*';
            this.tePassword.Size = new System.Drawing.Size(213, 20);
            this.tePassword.TabIndex = 8;
            this.tePassword.EditValueChanged += new System.EventHandler(this.tePassword_EditValueChanged);
            // 
            // teUser
            // 
            this.teUser.EditValue = "sa";
            this.teUser.Enabled = false;
            this.teUser.Location = new System.Drawing.Point(178, 115);
            this.teUser.Name = "teUser";
            this.teUser.Size = new System.Drawing.Size(213, 20);
            this.teUser.TabIndex = 6;
            this.teUser.EditValueChanged += new System.EventHandler(this.teUser_EditValueChanged);
            // 
            // rbLogin
            // 
            this.rbLogin.Location = new System.Drawing.Point(3, 52);
            this.rbLogin.Name = "rbLogin";
            this.rbLogin.Properties.Appearance.BackColor = System.Drawing.Color.Transparent;
            this.rbLogin.Properties.Appearance.Options.UseBackColor = true;
            this.rbLogin.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.rbLogin.Properties.Items.AddRange(new DevExpress.XtraEditors.Controls.RadioGroupItem[] {
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Использовать &учётную запись Windows"),
            new DevExpress.XtraEditors.Controls.RadioGroupItem(null, "Использовать учётную &запись сервера")});
            this.rbLogin.Size = new System.Drawing.Size(388, 61);
            this.rbLogin.TabIndex = 4;
            this.rbLogin.SelectedIndexChanged += new System.EventHandler(this.rbLogin_SelectedIndexChanged);
            // 
            // cbPlatform
            // 
            this.cbPlatform.EditValue = "Microsoft SQL Server";
            this.cbPlatform.Location = new System.Drawing.Point(178, 0);
            this.cbPlatform.Name = "cbPlatform";
            this.cbPlatform.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cbPlatform.Properties.Items.AddRange(new object[] {
            "Microsoft SQL Server",
            "Oracle"});
            this.cbPlatform.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cbPlatform.Size = new System.Drawing.Size(213, 20);
            this.cbPlatform.TabIndex = 1;
            // 
            // wizardControl
            // 
            this.wizardControl.Controls.Add(this.wpDestinationServer);
            this.wizardControl.Controls.Add(this.wpProcess);
            this.wizardControl.Controls.Add(this.wpOptions);
            this.wizardControl.Controls.Add(this.wpFileServer);
            this.wizardControl.Controls.Add(this.wpRefrences);
            this.wizardControl.Controls.Add(this.wpSource);
            this.wizardControl.Controls.Add(this.wpArchvators);
            this.wizardControl.Controls.Add(this.wpComplete);
            this.wizardControl.Controls.Add(this.wpSetReferenceConvertToList);
            this.wizardControl.Controls.Add(this.wpSelectArchivesStorage);
            this.wizardControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardControl.Location = new System.Drawing.Point(0, 0);
            this.wizardControl.LookAndFeel.SkinName = "Money Twins";
            this.wizardControl.Name = "wizardControl";
            this.wizardControl.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this.wpDestinationServer,
            this.wpSource,
            this.wpOptions,
            this.wpRefrences,
            this.wpSelectArchivesStorage,
            this.wpSetReferenceConvertToList,
            this.wpFileServer,
            this.wpArchvators,
            this.wpProcess,
            this.wpComplete});
            this.wizardControl.Size = new System.Drawing.Size(601, 432);
            this.wizardControl.Text = "Импорт данных из предыдущей версии T-FLEX DOCs";
            this.wizardControl.WizardStyle = DevExpress.XtraWizard.WizardStyle.WizardAero;
            this.wizardControl.SelectedPageChanged += new DevExpress.XtraWizard.WizardPageChangedEventHandler(this.wizardControl_SelectedPageChanged);
            this.wizardControl.SelectedPageChanging += new DevExpress.XtraWizard.WizardPageChangingEventHandler(this.wizardControl_SelectedPageChanging);
            this.wizardControl.CancelClick += new System.ComponentModel.CancelEventHandler(this.wizardControl_CancelClick);
            this.wizardControl.FinishClick += new System.ComponentModel.CancelEventHandler(this.wizardControl_FinishClick);
            // 
            // wpSetReferenceConvertToList
            // 
            this.wpSetReferenceConvertToList.Controls.Add(this.gcToList);
            this.wpSetReferenceConvertToList.Name = "wpSetReferenceConvertToList";
            this.wpSetReferenceConvertToList.Size = new System.Drawing.Size(541, 269);
            this.wpSetReferenceConvertToList.Text = "Справочники, которые возможно перенести в виде списка ";
            this.wpSetReferenceConvertToList.Visible = false;
            // 
            // gcToList
            // 
            this.gcToList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gcToList.Location = new System.Drawing.Point(0, 0);
            this.gcToList.MainView = this.gridView2;
            this.gcToList.Name = "gcToList";
            this.gcToList.Size = new System.Drawing.Size(541, 269);
            this.gcToList.TabIndex = 36;
            this.gcToList.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView2});
            // 
            // gridView2
            // 
            this.gridView2.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gcListImportCaption,
            this.gcListImportType});
            this.gridView2.GridControl = this.gcToList;
            this.gridView2.Name = "gridView2";
            this.gridView2.OptionsView.ShowGroupExpandCollapseButtons = false;
            this.gridView2.OptionsView.ShowGroupPanel = false;
            this.gridView2.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView2_CellValueChanged);
            this.gridView2.RowUpdated += new DevExpress.XtraGrid.Views.Base.RowObjectEventHandler(this.gridView2_RowUpdated);
            // 
            // gcListImportCaption
            // 
            this.gcListImportCaption.Caption = "Справочник";
            this.gcListImportCaption.FieldName = "Caption";
            this.gcListImportCaption.Name = "gcListImportCaption";
            this.gcListImportCaption.OptionsColumn.AllowEdit = false;
            this.gcListImportCaption.OptionsColumn.AllowGroup = DevExpress.Utils.DefaultBoolean.False;
            this.gcListImportCaption.OptionsColumn.ReadOnly = true;
            this.gcListImportCaption.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.gcListImportCaption.Visible = true;
            this.gcListImportCaption.VisibleIndex = 1;
            this.gcListImportCaption.Width = 375;
            // 
            // gcListImportType
            // 
            this.gcListImportType.Caption = "Импортировать";
            this.gcListImportType.FieldName = "Import";
            this.gcListImportType.Name = "gcListImportType";
            this.gcListImportType.UnboundType = DevExpress.Data.UnboundColumnType.Object;
            this.gcListImportType.Visible = true;
            this.gcListImportType.VisibleIndex = 0;
            this.gcListImportType.Width = 70;
            // 
            // wpSelectArchivesStorage
            // 
            this.wpSelectArchivesStorage.Controls.Add(this.cSelectArchiveDestination1);
            this.wpSelectArchivesStorage.Name = "wpSelectArchivesStorage";
            this.wpSelectArchivesStorage.Size = new System.Drawing.Size(541, 269);
            this.wpSelectArchivesStorage.Tag = "";
            this.wpSelectArchivesStorage.Text = "Выбор справочников для архивов";
            this.wpSelectArchivesStorage.Visible = false;
            // 
            // cSelectArchiveDestination1
            // 
            this.cSelectArchiveDestination1.AutoSize = true;
            this.cSelectArchiveDestination1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cSelectArchiveDestination1.Location = new System.Drawing.Point(0, 0);
            this.cSelectArchiveDestination1.Name = "cSelectArchiveDestination1";
            this.cSelectArchiveDestination1.Size = new System.Drawing.Size(541, 269);
            this.cSelectArchiveDestination1.TabIndex = 0;
            // 
            // lcBuildNumber
            // 
            this.lcBuildNumber.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lcBuildNumber.Enabled = false;
            this.lcBuildNumber.Location = new System.Drawing.Point(41, 406);
            this.lcBuildNumber.Name = "lcBuildNumber";
            this.lcBuildNumber.Size = new System.Drawing.Size(42, 13);
            this.lcBuildNumber.TabIndex = 15;
            this.lcBuildNumber.Text = "12.0.0.0";
            // 
            // importedRefrenceListBindingSource
            // 
            this.importedRefrenceListBindingSource.DataSource = typeof(ImportedRefrenceList);
            // 
            // LegacyForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(601, 432);
            this.Controls.Add(this.lcBuildNumber);
            this.Controls.Add(this.wizardControl);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(600, 436);
            this.Name = "LegacyForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Импорт из предыдущей версии";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LegacyForm_FormClosing);
            this.Load += new System.EventHandler(this.LegacyForm_Load);
            this.wpComplete.ResumeLayout(false);
            this.wpArchvators.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl4)).EndInit();
            this.panelControl4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gvArchivators)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvArchivatorsView)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemButtonEdit1)).EndInit();
            this.wpSource.ResumeLayout(false);
            this.wpSource.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbSourceDatabase.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbSourceServer.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teSourcePassword.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teSourceUser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbSourceLogin.Properties)).EndInit();
            this.wpRefrences.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl6)).EndInit();
            this.panelControl6.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gvRefrences)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.importedRefrenceListBindingSource1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl2)).EndInit();
            this.panelControl2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbImportArcivesSeparate.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkDocImport.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl10)).EndInit();
            this.panelControl10.ResumeLayout(false);
            this.wpFileServer.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gvFlileServers)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gvFileServers)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this._repositoryItemButtonEdit)).EndInit();
            this.wpOptions.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.cbCheckNotUniquieObjects.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbCheckNomenclatureClasses.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chBackupDatabase.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chConvertToLists.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chFileAccess.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chExtractfiles.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chImportObjectAccess.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chImportRefrenceAccess.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chConvertToVarchar.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chFieldNameLeave.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chTablesNameLeave.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chExtractLinks.Properties)).EndInit();
            this.wpProcess.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl5)).EndInit();
            this.panelControl5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.lbOutput)).EndInit();
            this.cmOutput.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl3)).EndInit();
            this.panelControl3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl9)).EndInit();
            this.panelControl9.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.progressBarControl.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl8)).EndInit();
            this.panelControl8.ResumeLayout(false);
            this.panelControl8.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl7)).EndInit();
            this.wpDestinationServer.ResumeLayout(false);
            this.wpDestinationServer.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cbDatabase.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.beDatabasePath.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbServer.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tePassword.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.teUser.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.rbLogin.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cbPlatform.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl)).EndInit();
            this.wizardControl.ResumeLayout(false);
            this.wpSetReferenceConvertToList.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gcToList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView2)).EndInit();
            this.wpSelectArchivesStorage.ResumeLayout(false);
            this.wpSelectArchivesStorage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.importedRefrenceListBindingSource)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components;
        private DevExpress.XtraWizard.CompletionWizardPage wpComplete;
        private DevExpress.XtraEditors.LabelControl lcFinishMessage;
        private DevExpress.XtraWizard.WizardPage wpArchvators;
        private DevExpress.XtraEditors.PanelControl panelControl4;
        private DevExpress.XtraGrid.GridControl gvArchivators;
        private DevExpress.XtraWizard.WizardPage wpRefrences;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private DevExpress.XtraEditors.PanelControl panelControl2;
        private DevExpress.XtraWizard.WizardPage wpFileServer;
        private System.Windows.Forms.Panel panel2;
        private DevExpress.XtraGrid.GridControl gvFlileServers;
        private System.Windows.Forms.Label label1;
        private DevExpress.XtraWizard.WizardPage wpOptions;
        private DevExpress.XtraEditors.CheckEdit chFileAccess;
        private DevExpress.XtraEditors.CheckEdit chExtractfiles;
        private DevExpress.XtraEditors.CheckEdit chImportObjectAccess;
        private DevExpress.XtraEditors.CheckEdit chImportRefrenceAccess;
        private DevExpress.XtraEditors.CheckEdit chConvertToVarchar;
        private DevExpress.XtraEditors.CheckEdit chFieldNameLeave;
        private DevExpress.XtraEditors.CheckEdit chTablesNameLeave;
        private DevExpress.XtraEditors.CheckEdit chExtractLinks;
        private DevExpress.XtraWizard.WizardPage wpProcess;
        private DevExpress.XtraWizard.WizardPage wpDestinationServer;
        private DevExpress.XtraEditors.ComboBoxEdit cbServer;
        private DevExpress.XtraEditors.TextEdit tePassword;
        private DevExpress.XtraEditors.TextEdit teUser;
        private DevExpress.XtraEditors.RadioGroup rbLogin;
        private DevExpress.XtraEditors.ComboBoxEdit cbPlatform;
        /// <summary>
        /// Its page order is fixed in the designer, from destination server to completion;
        /// PrepareComparePages inserts generated pages into this collection at runtime.
        /// </summary>
        private DevExpress.XtraWizard.WizardControl wizardControl;
        private DevExpress.XtraEditors.ComboBoxEdit cbDatabase;
        private DevExpress.XtraEditors.ButtonEdit beDatabasePath;
        private DevExpress.XtraWizard.WizardPage wpSource;
        private DevExpress.XtraEditors.ComboBoxEdit cbSourceDatabase;
        private DevExpress.XtraEditors.ComboBoxEdit cbSourceServer;
        private DevExpress.XtraEditors.TextEdit teSourcePassword;
        private DevExpress.XtraEditors.TextEdit teSourceUser;
        private DevExpress.XtraEditors.RadioGroup rbSourceLogin;
        private DevExpress.XtraEditors.PanelControl panelControl5;
        private DevExpress.XtraEditors.ListBoxControl lbOutput;
        private DevExpress.XtraEditors.PanelControl panelControl6;
        private DevExpress.XtraGrid.GridControl gvRefrences;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.Columns.GridColumn gcReferenceImport;
        private DevExpress.XtraGrid.Columns.GridColumn gcCaption;
        private System.Windows.Forms.BindingSource importedRefrenceListBindingSource;
        private System.Windows.Forms.BindingSource importedRefrenceListBindingSource1;
        private DevExpress.XtraEditors.CheckEdit chConvertToLists;
        private DevExpress.XtraWizard.WizardPage wpSetReferenceConvertToList;
        private DevExpress.XtraGrid.GridControl gcToList;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView2;
        private DevExpress.XtraGrid.Columns.GridColumn gcListImportType;
        private DevExpress.XtraGrid.Columns.GridColumn gcListImportCaption;
        private DevExpress.XtraGrid.Views.Grid.GridView gvArchivatorsView;
        private DevExpress.XtraGrid.Views.Grid.GridView gvFileServers;
        private DevExpress.XtraGrid.Columns.GridColumn gcfileServerName;
        private DevExpress.XtraGrid.Columns.GridColumn gсfileServerAddress;
        private DevExpress.XtraGrid.Columns.GridColumn gсserverPlaceAddress;
        private DevExpress.XtraGrid.Columns.GridColumn gсrealPath;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit _repositoryItemButtonEdit;
        private DevExpress.XtraGrid.Columns.GridColumn gcExtract;
        private DevExpress.XtraGrid.Columns.GridColumn gсName;
        private DevExpress.XtraGrid.Columns.GridColumn gсExtension;
        private DevExpress.XtraGrid.Columns.GridColumn gcFullPath;
        private DevExpress.XtraEditors.Repository.RepositoryItemButtonEdit repositoryItemButtonEdit1;
        private DevExpress.XtraEditors.PanelControl panelControl3;
        private DevExpress.XtraEditors.LabelControl lcBuildNumber;
        private DevExpress.XtraEditors.PanelControl panelControl9;
        /// <summary>
        /// Its Maximum is the total action weight during the import and the action count during a
        /// restore.
        /// </summary>
        private DevExpress.XtraEditors.ProgressBarControl progressBarControl;
        private DevExpress.XtraEditors.PanelControl panelControl8;
        private DevExpress.XtraEditors.PanelControl panelControl7;
        private DevExpress.XtraEditors.LabelControl subProcessLabel;
        private DevExpress.XtraEditors.CheckEdit chBackupDatabase;
        private DevExpress.XtraEditors.PanelControl panelControl10;
        private System.Windows.Forms.Button unselectAll;
        private System.Windows.Forms.Button selectAll;
        private System.Windows.Forms.ContextMenuStrip cmOutput;
        private System.Windows.Forms.ToolStripMenuItem miCopy;
        private DevExpress.XtraEditors.CheckEdit cbCheckNomenclatureClasses;
        private DevExpress.XtraEditors.CheckEdit cbCheckNotUniquieObjects;
        private DevExpress.XtraWizard.WizardPage wpSelectArchivesStorage;
        /// <summary>
        /// Its SelectArchives is read by CreateActions and PrepareComparePages, so it must be
        /// initialized and saved before the process page.
        /// </summary>
        private cSelectArchiveDestination cSelectArchiveDestination1;
        private DevExpress.XtraEditors.CheckEdit chkDocImport;
        private DevExpress.XtraEditors.CheckEdit cbImportArcivesSeparate;

        #endregion

        private delegate void AsyncErrorCallback(Exception ex);
        /// <summary>
        /// These delegates type the Invoke calls that move worker-thread updates onto the UI
        /// thread.
        /// </summary>
        private delegate void FinishedCallback(Exception ex);
        private delegate void OutputCallback(string[] messages);
        private delegate void SetProgressCallback(int position);
        private delegate void SetSetNextCallback(bool allow);
        private delegate void SetSubProgressPositionCallback(bool visible, string text);
}
}
