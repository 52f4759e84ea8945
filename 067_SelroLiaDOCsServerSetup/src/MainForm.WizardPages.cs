/*
 * Builds the page layer of the server setup wizard: an abstract page type ties each page object to
 * its DevExpress wizard page and to the shared settings held by the owning form, and a fixed-slot
 * collection keeps one page per PageType value. Pages read one another through the collection's
 * typed accessors. For example, the SQL job, references and undo-checkout pages all read
 * DatabaseInfo from the database server page. LoadSettings and SaveSettings move values between
 * the controls and a SetupConfiguration or registry key. BeforeShow is where pages validate, query
 * the database and refill their controls, and on failure they log, show a message box and return
 * false.
 */
namespace SelroLia.DOCs.ServerSetup
{
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	using System.Data.SqlClient;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Windows.Forms;
	using System.Xml.Serialization;

	using DevExpress.XtraEditors;
	using DevExpress.XtraTreeList;
	using DevExpress.XtraTreeList.Nodes;
	using DevExpress.XtraWizard;

	using Microsoft.Win32;

	using NLog;

	using SelroLia.DOCs.CachingFileServerConfig;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Enums;
	using SelroLia.DOCs.Common.Extensions;
	using SelroLia.DOCs.Database;
	using SelroLia.DOCs.DatabaseObjects;
	using SelroLia.DOCs.DatabaseObjects.Gateways;
	using SelroLia.DOCs.DatabaseToolkit;
	using SelroLia.DOCs.EventServiceConfig;
	using SelroLia.DOCs.FileConversionServiceConfig;
	using SelroLia.DOCs.FileServerConfig;
	using SelroLia.DOCs.Model.InstanceFinder;
	using SelroLia.DOCs.Resources;
	using SelroLia.DOCs.Resources.Icons;
	using SelroLia.DOCs.RPC;
	using SelroLia.DOCs.Server.Common;
	using SelroLia.DOCs.ServerConfig;
	using ServerConfiguration = SelroLia.DOCs.ServerConfig.ServerConfiguration;
	using Strings = SelroLia.DOCs.ServerResources.Strings;
	using SelroLia.DOCs.ServerResources;
	using SelroLia.DOCs.ServerSetup.Actions;
	using SelroLia.DOCs.ServerSetup.Configuration;
	using SelroLia.DOCs.ServerSetup.Properties;

	public sealed partial class MainForm : XtraForm, IMainForm
	{
		/// <summary>
		/// Base for every wizard page: holds the owning form, exposes its settings sections, and
		/// gives default no-op registry load/save and always-true show hooks.
		/// </summary>
		private abstract class SetupWizardPage
		{
			protected MainForm MainForm { get; private set; }

			// The name some pages give the main form.
			protected MainForm _mainForm => MainForm;

			/// <summary>
			/// The page's slot in SetupWizardPageCollection is the numeric value of its PageType,
			/// so each page type must map to a distinct value below the collection size.
			/// </summary>
			public int Index
			{
				get { return (int)Type; }
			}

			public abstract BaseWizardPage Page { get; }

			public abstract PageType Type { get; }

			public abstract void Initialize();

			/// <summary>
			/// Optional registry overload; only pages that keep values in the registry override it,
			/// while the SetupConfiguration overloads are mandatory.
			/// </summary>
			public virtual void LoadSettings( RegistryKey settingsKey )
			{
			}
			public abstract void LoadSettings( SetupConfiguration settings );

			public virtual void SaveSettings( RegistryKey settingsKey )
			{
			}
			public abstract void SaveSettings( SetupConfiguration settings );

			/// <summary>
			/// MainForm must be set before Page is read, because derived Page overrides return a
			/// field of MainForm. Storing the page object in Tag lets code holding the wizard page
			/// get back to its page object.
			/// </summary>
			protected SetupWizardPage( MainForm owner )
			{
				this.MainForm               = owner;
				this.Page.Tag               = this;
			}

			/// <summary>
			/// Returns the stored value's ToString() text, or defaultValue when the name is absent
			/// from the key.
			/// </summary>
			protected string GetValue( RegistryKey settingsKey, string name, string defaultValue )
			{
				object value = settingsKey.GetValue( name );
				return value != null ? value.ToString() : defaultValue;
			}

			/// <summary>
			/// Convert.ToBoolean accepts numeric values (0 is false, anything else true) and the
			/// strings "True"/"False". Other text such as "1" throws FormatException.
			/// </summary>
			protected bool GetValue( RegistryKey settingsKey, string name, bool defaultValue )
			{
				object value = settingsKey.GetValue( name );
				return value != null ? Convert.ToBoolean( value ) : defaultValue;
			}

			/// <summary>
			/// Maps a combo index to the enum by an offset of 2: index 0 gives value 2, index 2
			/// gives value 4. GetSelectedIndex below is the exact inverse.
			/// </summary>
			protected static ServiceStartMode GetStartMode( int selectedIndex )
			{
				return (ServiceStartMode)( selectedIndex + 2 );
			}

			protected static int GetSelectedIndex( ServiceStartMode mode )
			{
				return (int)mode - 2;
			}

			protected ServerConfiguration ServerConfig
			{
				get { return this.MainForm.Settings.AppServerConfig; }
			}

			protected FileServerConfiguration FileServerConfig
			{
				get { return this.MainForm.Settings.FileServerConfig; }
			}

			protected CachingFileServerConfiguration CachingFileServerConfig
			{
				get { return this.MainForm.Settings.CachingFileServerConfig; }
			}

			protected EventServiceConfiguration EventServiceConfig
			{
				get { return this.MainForm.Settings.EventServerConfig; }
			}

			protected FileConversionServiceConfiguration FileConversionServerConfig
			{
				get { return this.MainForm.Settings.FileConversionServiceConfig; }
			}

			protected SetupWizardPageCollection Pages
			{
				get { return this.MainForm._pages; }
			}

			/// <summary>
			/// Default is always shown; pages override this to skip themselves based on choices
			/// made on the welcome and database pages.
			/// </summary>
			public virtual bool Visible
			{
				get { return true; }
			}

			public virtual bool AfterShow()
			{
				return true;
			}

			/// <summary>
			/// Derived pages in this file return false from BeforeShow after a failed check or an
			/// error message.
			/// </summary>
			public virtual bool BeforeShow()
			{
				return true;
			}
		}

		private partial class ProcessPage : SetupWizardPage
		{
			/// <summary>
			/// Runs only when the database or application server is being set up. It refreshes
			/// DatabaseInfo so the check uses the current server state.
			/// </summary>
			public override bool BeforeShow()
			{
				if ( Pages.Welcome.SetupDatabase || Pages.Welcome.SetupApplicationServer )
				{
					try
					{
						Pages.DatabaseServer.UpdateDatabaseInfo();
						// An existing database that is not a DOCs database is rejected, except on
						// MSSQLCE, where that check is not applied.
						if (Pages.DatabaseServer.DatabaseInfo.Exists && !Pages.DatabaseServer.DatabaseInfo.IsDOCsDatabase && Pages.DatabaseServer.DatabaseInfo.DatabaseServer != DatabaseServerType.MSSQLCE)
						{
							XtraMessageBox.Show( this.MainForm, string.Format( Strings.Texts.IsNotADatabase, Pages.Database.Database, "T-FLEX DOCs" ), this.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error );
							return false;
						}
					}
					catch ( Exception ex )
					{
						SetupLogger.NLog.Error( ex );
						XtraMessageBox.Show( this.MainForm, Resources.ErrorConnectToServer + ex.Message, this.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error );
						return false;
					}
				}

				return true;
			}
		}

		/// <summary>
		/// Lets the user pick which configurations to install. The list lives in MainForm.Settings
		/// so it survives leaving and re-entering the page.
		/// </summary>
		private class ReferencesPage : SetupWizardPage
		{
			public ReferencesPage( MainForm owner ) : base( owner )
			{
			}

			public override void Initialize()
			{
			}

			public override void LoadSettings( SetupConfiguration settings )
			{
			}

			public override void SaveSettings( SetupConfiguration settings )
			{
			}

			public override BaseWizardPage Page
			{
				get { return this.MainForm._wpReferences; }
			}

			public override PageType Type
			{
				get { return PageType.References; }
			}

			public List<Configuration.Configuration> Configurations
			{
				get { return MainForm.Settings.Configurations; }
				set { MainForm.Settings.Configurations = value; }
			}

			public override bool Visible
			{
				get { return Pages.Welcome.SetupDatabase; }
			}

			public override bool BeforeShow()
			{
				try
				{
					// Stops before any server access if the database server page reports invalid
					// connection parameters.
					if ( MainForm.CheckErrorMessageNotEmpty( MainForm._pages.DatabaseServer.GetDatabaseInfoParametersErrorMessage(), true ) )
						return false;

					// The last argument is true when the database will be created fresh: it does
					// not exist, it is being dropped, or this is a custom setup.
					List<Configuration.Configuration> newConfigurations =
						SetupConfigurationFactory.GetSetupConfigurations(
							DatabaseSetup.ConfigurationFilePath, Pages.DatabaseServer.DatabaseInfo,
							!Pages.Database.SelectedDatabaseExists || Pages.Database.DropDatabase || MainForm.CustomSetup );

					// Carries the user's earlier choices over to the freshly built list by
					// KeyName. Installed configurations stay included. For example,
					// Installed=false with an earlier Included=true gives Included=true. Entries
					// with no earlier match keep the factory's value.
					if ( Configurations != null )
					{
						foreach ( Configuration.Configuration conf in newConfigurations )
						{
							Configuration.Configuration exist = Configurations.Find( c => c.KeyName == conf.KeyName );
							if ( exist != null )
								conf.Included = conf.Installed || exist.Included;
						}
					}

					// The same new list becomes both the grid's data source and the stored
					// settings, so edits in the grid are what SaveSettings-time code sees.
					MainForm._rReferencesGrid.DataSource = Configurations = newConfigurations;
				}
				catch ( Exception ex )
				{
					SetupLogger.NLog.Error( ex );
					XtraMessageBox.Show( this.MainForm, Resources.ErrorConnectToServer + ex.Message, this.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error );
					return false;
				}

				return true;
			}
		}

		/// <summary>
		/// Read-only fixed array of 16 pages indexed by PageType value. Add writes into slot
		/// item.Index rather than appending, so construction order does not decide position.
		/// </summary>
		private class SetupWizardPageCollection : IList<SetupWizardPage>
		{
			/// <summary>
			/// Every slot must be filled by the constructor: Initialize, enumeration and the typed
			/// accessors all assume no slot is null.
			/// </summary>
			private readonly SetupWizardPage[] _pages = new SetupWizardPage[16];

			public SetupWizardPageCollection( MainForm owner )
			{
				Add( new WelcomePage            ( owner ) );
				Add( new DatabaseServerPage     ( owner ) );
				Add( new DatabasePage           ( owner ) );
				Add( new SqlJobPage             ( owner ) );
				Add( new ReferencesPage         ( owner ) );
				Add( new UndoCheckOutPage       ( owner ) );
				Add( new ApplicationServerPage  ( owner ) );
				Add( new AutoUpdatePage         ( owner ) );
				Add( new FileServerPage         ( owner ) );
				Add( new CachingFileServerPage  ( owner ) );
				Add( new FileConversionServerPage(owner ) );
				Add( new FileServerStoragesPage ( owner ) );
				Add( new FileReferenceStoragesPage( owner ) );
				Add( new EventServerPage        ( owner ) );
				Add( new ProcessPage            ( owner ) );
				Add( new FinishPage             ( owner ) );
			}

			/// <summary>
			/// Calls Initialize on pages in slot order, which is PageType order rather than the
			/// order of the Add calls.
			/// </summary>
			public void Initialize()
			{
				foreach ( SetupWizardPage page in _pages )
				{
					page.Initialize();
				}
			}

			/// <summary>
			/// The typed accessors cast fixed slots. The slot number must equal the page's PageType
			/// value, or the cast throws InvalidCastException.
			/// </summary>
			public WelcomePage Welcome
			{
				get { return (WelcomePage)_pages[0]; }
			}

			public DatabaseServerPage DatabaseServer
			{
				get { return (DatabaseServerPage)_pages[1]; }
			}

			public DatabasePage Database
			{
				get { return (DatabasePage)_pages[2]; }
			}

			public SqlJobPage SqlJob
			{
				get { return (SqlJobPage)_pages[3]; }
			}
			
			public ReferencesPage References
			{
				get { return (ReferencesPage)_pages[4]; }
			}

			public UndoCheckOutPage UndoCheckOut
			{
				get { return (UndoCheckOutPage)_pages[5]; }
			}

			public ApplicationServerPage ApplicationServer
			{
				get { return (ApplicationServerPage)_pages[6]; }
			}

			public AutoUpdatePage AutoUpdate
			{
				get { return (AutoUpdatePage)_pages[7]; }
			}

			public FileServerPage FileServer
			{
				get { return (FileServerPage)_pages[8]; }
			}

			public CachingFileServerPage CachingFileServer
			{
				get { return (CachingFileServerPage)_pages[9]; }
			}

			public FileServerStoragesPage FileServerStorages
			{
				get { return (FileServerStoragesPage)_pages[10]; }
			}

			public FileReferenceStoragesPage FileReferenceStorages
			{
				get { return (FileReferenceStoragesPage)_pages[11]; }
			}

			public EventServerPage EventServer
			{
				get { return (EventServerPage)_pages[12]; }
			}

			public ProcessPage Process
			{
				get { return (ProcessPage)_pages[14]; }
			}

			public FinishPage Finish
			{
				get { return (FinishPage)_pages[15]; }
			}

			/// <summary>
			/// Index-based read only; replacing pages is not allowed once the collection is built.
			/// </summary>
			public SetupWizardPage this[ int index]
			{
				get { return _pages[index]; }
				set { throw new NotSupportedException(); }
			}

			/// <summary>
			/// Uses the page's own Index instead of searching, so it returns a slot number for any
			/// page passed in.
			/// </summary>
			int IList<SetupWizardPage>.IndexOf( SetupWizardPage item )
			{
				return item.Index;
			}

			void IList<SetupWizardPage>.Insert( int index, SetupWizardPage item )
			{
				throw new NotSupportedException();
			}

			void IList<SetupWizardPage>.RemoveAt( int index )
			{
				throw new NotSupportedException();
			}

			public void Add( SetupWizardPage item )
			{
				_pages[item.Index] = item;
			}

			/// <summary>
			/// Always 16, the array length, whatever was added.
			/// </summary>
			public int Count
			{
				get { return _pages.Length; }
			}

			void ICollection<SetupWizardPage>.Clear()
			{
				throw new NotSupportedException();
			}

			bool ICollection<SetupWizardPage>.Contains( SetupWizardPage item )
			{
				return true;
			}

			void ICollection<SetupWizardPage>.CopyTo( SetupWizardPage[] array, int arrayIndex )
			{
				_pages.CopyTo( array, arrayIndex );
			}

			bool ICollection<SetupWizardPage>.IsReadOnly
			{
				get { return true; }
			}

			bool ICollection<SetupWizardPage>.Remove( SetupWizardPage item )
			{
				throw new NotSupportedException();
			}

			public IEnumerator<SetupWizardPage> GetEnumerator()
			{
				return ((IEnumerable<SetupWizardPage>)_pages).GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return _pages.GetEnumerator();
			}
		}

		/// <summary>
		/// Edits the scheduled database maintenance tasks of the application server config. For SQL
		/// Server below version 152 it can prefill them from the schedule of an existing SQL Agent
		/// job.
		/// </summary>
		private class SqlJobPage : SetupWizardPage
		{
			/// <summary>
			/// Cleared by ReadLegacyJob so the existing job is read at most once per session, and a
			/// later visit keeps the user's edits.
			/// </summary>
			private bool           _checkLegacyJob = true;

			public override BaseWizardPage Page
			{
				get { return MainForm._wpSqlJob; }
			}

			public override PageType Type
			{
				get { return PageType.SqlJob; }
			}

			public SqlJobPage( MainForm owner ) : base( owner )
			{
			}

			/// <summary>
			/// Copies each TaskType flag of the saved task mask into its checkbox, then the run
			/// time and the per-day flags.
			/// </summary>
			public override void Initialize()
			{
				Backup				= this.ServerConfig.Tasks.Tasks.HasFlag(TaskType.Backup);
				Reindex				= this.ServerConfig.Tasks.Tasks.HasFlag(TaskType.RegenerateIndexes);
				Shrink              = this.ServerConfig.Tasks.Tasks.HasFlag(TaskType.Shrink);
				RefreshAccesses		= this.ServerConfig.Tasks.Tasks.HasFlag(TaskType.RefreshAccesses);
				GatherStatistics	= this.ServerConfig.Tasks.Tasks.HasFlag(TaskType.GatherStatistics);
				TimeOfDay			= this.ServerConfig.Tasks.TimeOfDay;

				foreach (var day in AdvancedEnumsExtensions.EnumHelper<DayOfWeek>.AllValues)
				{
					SetDayCheckState(day, this.ServerConfig.Tasks[day]);
				}
			}

			public override void LoadSettings(SetupConfiguration settings)
			{
			}

			/// <summary>
			/// Rebuilds the task mask from zero, so unchecked tasks are removed rather than kept
			/// from the old value.
			/// </summary>
			public override void SaveSettings(SetupConfiguration settings)
			{
				settings.AppServerConfig.Tasks.Tasks = 0;
				settings.AppServerConfig.Tasks.TimeOfDay = this.TimeOfDay;
				
				// Backup path, format and compression come from the database page and are written
				// only when backup is checked. Otherwise the previous backup fields stay as they
				// were.
				if (this.Backup)
				{
					settings.AppServerConfig.Tasks.Tasks |= TaskType.Backup;
					settings.AppServerConfig.Tasks.BackupPath = this.Pages.Database.DatabasePath;
					settings.AppServerConfig.Tasks.BackupFormat = this.Pages.Database.BackupDatabaseFormat;
					settings.AppServerConfig.Tasks.BackupCompression = this.Pages.Database.BackupCompression;
					settings.AppServerConfig.Tasks.BackupCompressionOption = this.Pages.Database.BackupCompressionOption;
				}

				if (this.Reindex)
				{
					settings.AppServerConfig.Tasks.Tasks |= TaskType.RegenerateIndexes;
				}

				if (this.Shrink)
				{
					settings.AppServerConfig.Tasks.Tasks |= TaskType.Shrink;
				}

				if (this.RefreshAccesses)
				{
					settings.AppServerConfig.Tasks.Tasks |= TaskType.RefreshAccesses;
				}

				if (this.GatherStatistics)
				{
					settings.AppServerConfig.Tasks.Tasks |= TaskType.GatherStatistics;
				}

				// Writes a flag for every DayOfWeek value, so all seven days are overwritten each
				// save.
				foreach (var day in AdvancedEnumsExtensions.EnumHelper<DayOfWeek>.AllValues)
				{
					settings.AppServerConfig.Tasks[day] = GetDayCheckState(day);
				}
			}

			/// <summary>
			/// Shown only for a non-custom setup that installs the application server on SQL Server
			/// or Azure SQL. A new list is built on each read.
			/// </summary>
			public override bool Visible
			{
				get
				{
					var supportedSqlServerTypes = new List<DatabaseServerType>
					{
						DatabaseServerType.SqlServer,
						DatabaseServerType.AzureSql,
					};

					return  !MainForm.CustomSetup &&
							Pages.Welcome.SetupApplicationServer &&
							supportedSqlServerTypes.Contains(Pages.DatabaseServer.Platform);
				}
			}

			public bool Backup
			{
				get { return MainForm._sjEnableBackupCheck.Checked; }
				set { MainForm._sjEnableBackupCheck.Checked = value; }
			}

			public bool Reindex
			{
				get { return MainForm._sjReindexCheck.Checked; }
				set { MainForm._sjReindexCheck.Checked = value; }
			}

			public bool Shrink
			{
				get { return MainForm._sjShrinkCheck.Checked; }
				set { MainForm._sjShrinkCheck.Checked = value; }
			}

			public bool RefreshAccesses
			{
				get { return MainForm._sjRefreshAccessCacheCheck.Checked; }
				set { MainForm._sjRefreshAccessCacheCheck.Checked = value; }
			}

			public bool GatherStatistics
			{
				get { return MainForm._sjGatherStatisticsCheck.Checked; }
				set { MainForm._sjGatherStatisticsCheck.Checked = value; }
			}

			public DateTime TimeOfDay
			{
				get { return MainForm._sjScheduleSettings.TimeOfDay; }
				set { MainForm._sjScheduleSettings.TimeOfDay = value; }
			}

			public bool GetDayCheckState( DayOfWeek day )
			{
				return MainForm._sjScheduleSettings.DayCheckBoxChecked( day );
			}

			public void SetDayCheckState( DayOfWeek day, bool check )
			{
				MainForm._sjScheduleSettings.SetDayCheckState( day, check );
			}

			/// <summary>
			/// Checks the database state first, then repeats the platform check, so the page also
			/// refuses on other platforms when reached directly.
			/// </summary>
			public override bool BeforeShow()
			{
				if ( !MainForm._pages.Database.CheckDatabaseState( Pages.DatabaseServer.DatabaseInfo ) )
					return false;

				switch ( Pages.DatabaseServer.Platform )
				{
					case DatabaseServerType.SqlServer:
					case DatabaseServerType.AzureSql:
						break;
					default:
						return false;
				}

				if ( _checkLegacyJob && Pages.DatabaseServer.Platform == DatabaseServerType.SqlServer && Pages.DatabaseServer.DatabaseInfo.DatabaseVersion < 152 )
				{
					ReadLegacyJob();
				}

				// Runs after any legacy read so the schedule controls match the task checkboxes
				// just set.
				UpdateScheduleStatus();

				return true;
			}

			public override bool AfterShow()
			{
				return true;
			}

			#region Implementation

			/// <summary>
			/// The schedule settings are enabled only while at least one task is checked.
			/// </summary>
			public void UpdateScheduleStatus()
			{
				MainForm._sjScheduleSettings.Enabled = Backup || Reindex || Shrink || RefreshAccesses || GatherStatistics;
			}

			/// <summary>
			/// Looks up the SQL Agent job named after the selected database in msdb via
			/// sp_help_job, matching the name without regard to case. It then copies the job's
			/// first schedule row and its step names into the controls.
			/// </summary>
			private void ReadLegacyJob()
			{
				// Cleared before any connection attempt, so a failure or a missing job also stops
				// later retries.
				_checkLegacyJob = false;

				using ( DatabaseGateway gateway = DatabaseGateway.CreateSqlGateway(Pages.DatabaseServer.Server, "msdb", Pages.DatabaseServer.User, Pages.DatabaseServer.Password, 1433, 600) )
				using ( new DatabaseSession( gateway ) )
				{
					Guid id = Guid.Empty;

					using ( DbDataReader reader = gateway.ExecuteReader( gateway.Naming.GetProcedure( "sp_help_job" ) ) )
					{
						string jobName = $"T-FLEX DOCs 18 Job {Pages.Database.Database}";
						int index = reader.GetOrdinal( "name" );
						while ( reader.Read() )
						{
							if ( string.Equals( reader.GetString( index ), jobName, StringComparison.OrdinalIgnoreCase ) )
							{
								id = reader.GetGuid(reader.GetOrdinal("job_id"));
								break;
							}
						}
					}

					// No matching job leaves the checkboxes and schedule as Initialize set them.
					if ( id == Guid.Empty )
						return;

					using ( DbDataReader reader = gateway.ExecuteReader( gateway.Naming.GetProcedure( "sp_help_jobschedule", gateway.Escape( id ) ) ) )
					{
						if ( !reader.Read() )
							return;

						MainForm._sjScheduleSettings.SetLegacyWeekDays( reader.GetInt32( reader.GetOrdinal( "freq_interval" ) ) );
						// The start time is formatted as six zero-padded digits, so 30000 becomes
						// "030000" before it is handed to the schedule control.
						MainForm._sjScheduleSettings.SetLegacyTimeOfDay( reader.GetInt32( reader.GetOrdinal( "active_start_time" ) ).ToString( "D6" ) );
					}

					using ( DbDataReader reader = gateway.ExecuteReader( gateway.Naming.GetProcedure( "sp_help_jobstep", gateway.Escape( id ) ) ) )
					{
						// Once a job is found, all task checkboxes are reset and each recognised
						// step name turns one back on. RefreshAccesses starts checked, so it ends
						// checked whether or not a step of that name exists. Unknown step names
						// are ignored.
						bool restorePoint = Shrink = GatherStatistics = false;
						bool reindex = restorePoint;
						Reindex = reindex;
						Backup = restorePoint;
						RefreshAccesses = true;
						while ( reader.Read() )
						{
							string stepName = reader.GetString( reader.GetOrdinal( "step_name" ) );

							switch ( stepName )
							{
								case "Backup":
									Backup = true;
									break;
								case "IndexRegeneration":
									Reindex = true;
									break;
								case "ShrinkDatabase":
									Shrink = true;
									break;
								case "RefreshAccesses":
									RefreshAccesses = true;
									break;
								case "GatherStatistics":
									GatherStatistics = true;
									break;
							}
						}
					}
				}
			}

			#endregion
		}

		/// <summary>
		/// Lists objects that remain checked out in existing configurations. The user must tick the
		/// confirm box before Next is allowed.
		/// </summary>
		private class UndoCheckOutPage : SetupWizardPage, IDisposable
		{
			public override BaseWizardPage Page
			{
				get { return MainForm._wpUndoCheckOut; }
			}

			public override PageType Type
			{
				get { return PageType.UndoCheckOut; }
			}

			public UndoCheckOutPage( MainForm owner ) : base( owner )
			{
			}

			private bool objectDisposed;

			/// <summary>
			/// One image list shared by every node in the tree. It is rebuilt on each show and
			/// disposed with the page.
			/// </summary>
			private readonly ImageList _icons = new ImageList { ImageSize = new Size( 16, 16 ) };

			/// <summary>
			/// Sets a static gateway switch, so the value read here applies process-wide. A missing
			/// registry value means false.
			/// </summary>
			public override void LoadSettings( RegistryKey settingsKey )
			{
				ParameterGroupsGateway.SkipDesktopDisable = GetValue( settingsKey, "SkipUndoCheckOutAction", false );
			}

			public override void LoadSettings(SetupConfiguration settings)
			{
				ParameterGroupsGateway.SkipDesktopDisable = settings.Switches.SkipUndoCheckOutAction;
			}

			public override void SaveSettings( SetupConfiguration settings )
			{
			}

			/// <summary>
			/// Hooks the confirm checkbox so AllowNext follows its state while the page is open.
			/// </summary>
			public override void Initialize()
			{
				MainForm._upTree.StateImageList = _icons;
				MainForm._upConfirmCheck.CheckedChanged += UpConfirmCheck_CheckedChanged;
			}

			private void UpConfirmCheck_CheckedChanged( object sender, EventArgs e )
			{
				this.Page.AllowNext = this.MainForm._upConfirmCheck.Checked;
			}

			/// <summary>
			/// Rebuilds the tree inside BeginUpdate/EndUpdate; the finally block ends the update on
			/// every exit path, including the early return and the error path.
			/// </summary>
			public override bool BeforeShow()
			{
				TreeList treeList = this.MainForm._upTree;
				try
				{
					treeList.BeginUpdate();
					treeList.ClearNodes();
					_icons.Images.Clear();

					var undoCheckOutReferences = UndoCheckOutReferencesHelper.GetUndoCheckOutReferences( Pages.DatabaseServer.DatabaseInfo );
					// On a null or empty list this returns before AllowNext is set, so the Next
					// button keeps its earlier state.
					if ( undoCheckOutReferences == null || undoCheckOutReferences.Count == 0 )
						return true;

					foreach ( UndoCheckOutInfo undoCheckOutReference in undoCheckOutReferences )
					{
						// Maps class id to image index for this reference. Images are appended to
						// the shared list, so indexes keep growing across references.
						Dictionary<int, int> classIconToImageIndex = new Dictionary<int, int>();
						foreach ( var kvp in undoCheckOutReference.ClassIcons )
						{
							if ( kvp.Value == null ) continue;
							using ( MemoryStream ms = new MemoryStream( kvp.Value ) )
							{
								Icon icon;
								try
								{
									icon = new Icon( ms, _icons.ImageSize );
								}
								catch
								{
									// Icon bytes that cannot be decoded fall back to the generic
									// reference icon, so every listed class still gets an image.
									icon = new Icon( Icons.Reference, _icons.ImageSize );
								}
								using ( icon )
								{
									_icons.Images.Add( icon );
									classIconToImageIndex.Add( kvp.Key, _icons.Images.Count-1 );
								}
							}
						}
						TreeListNode referenceNode = treeList.Nodes.Add( undoCheckOutReference );
						referenceNode[ "Name" ] = undoCheckOutReference.ReferenceCaption;
						// Class id 0 is the reference's own icon, and -1 means no image.
						referenceNode.StateImageIndex = classIconToImageIndex.TryGetValue( 0, out int imageIndex ) ? imageIndex : -1;

						foreach ( UndoCheckOutInfo.Object item in undoCheckOutReference.Objects )
						{
							TreeListNode itemNode = referenceNode.Nodes.Add( item );
							itemNode[ "Name" ] = item.Name;
							itemNode[ "Class" ] = item.ClassName;
							itemNode[ "User" ] = item.ClientViewName;
							itemNode[ "ID" ] = item.Id;

							// An object uses its class icon, then the id 0 icon, and otherwise no
							// image.
							itemNode.StateImageIndex = classIconToImageIndex.TryGetValue( item.ClassId, out imageIndex ) || classIconToImageIndex.TryGetValue( 0, out imageIndex ) ? imageIndex : -1;
						}

						referenceNode.ExpandAll();
					}
				}
				catch ( Exception ex )
				{
					SetupLogger.NLog.Error( ex );
					XtraMessageBox.Show( this.MainForm, ex.Message, this.MainForm.Text, MessageBoxButtons.OK, MessageBoxIcon.Error );
					return false;
				}
				finally
				{
					treeList.EndUpdate();
				}

				this.Page.AllowNext = this.MainForm._upConfirmCheck.Checked;

				return true;
			}

			/// <summary>
			/// Shown only for a non-custom setup that keeps an existing database and finds
			/// checked-out objects. Each read queries the database again.
			/// </summary>
			public override bool Visible
			{
				get
				{
					if ( MainForm.CustomSetup )
						return false;

					if ( Pages.Welcome.SetupDatabase && Pages.Database.SelectedDatabaseExists && !Pages.Database.DropDatabase )
					{
						var undoCheckOutReferences = UndoCheckOutReferencesHelper.GetUndoCheckOutReferences( Pages.DatabaseServer.DatabaseInfo );
						return undoCheckOutReferences != null && undoCheckOutReferences.Count > 0;
					}

					return false;
				}
			}

			/// <summary>
			/// Guarded so repeated Dispose calls release the image list only once.
			/// </summary>
			protected virtual void Dispose( bool disposing )
			{
				if ( !objectDisposed )
				{
					if ( disposing )
						_icons.Dispose();

					objectDisposed = true;
				}
			}

			void IDisposable.Dispose()
			{
				Dispose( true );
			}
		}

		private partial class WelcomePage : SetupWizardPage
		{
			/// <summary>
			/// Fills the previous-instances combo from installed server product keys that have a
			/// setup directory. It skips the key whose name matches, ignoring case, the local
			/// machine path of this product.
			/// </summary>
			public WelcomePage( MainForm owner ) : base( owner )
			{
				MainForm._wAppServerCheck.CheckedChanged += OnSetupApplicationServerCheckChanged;

				var serverKeys = ConfigurationKeyInfo.GetServerProductsKeys().ToList();

				List<VersionInstance> allVersions = new List<VersionInstance>();
				
				foreach ( var key in serverKeys.Where( x => !string.IsNullOrEmpty( x.SetupDirectory ) ).Where( x => string.Compare( x.Key.Name, $"{_hKeyLocalMachine}{ProductConfiguration.LocalMachineRegistryKey}", true ) != 0 ) )
					allVersions.Add( new VersionInstance() { ConfigurationKey = key } );
				
				// With no other installations found, the label, combo and description are hidden
				// and disabled.
				if (allVersions == null || allVersions.Count == 0)
				{
					MainForm._wPreviousInstancesLabel.Visible = false;
					MainForm._wPreviousInstancesLabel.Enabled = false;
					MainForm._wPreviousInstancesCombo.Visible = false;
					MainForm._wPreviousInstancesCombo.Enabled = false;
					MainForm._wPreviousInstanceDescriptionLabel.Visible = false;
					MainForm._wPreviousInstanceDescriptionLabel.Enabled = false;

				}

				// An empty VersionInstance is always item 0 and selected, so index 0 means no
				// previous instance is chosen.
				MainForm._wPreviousInstancesCombo.Properties.Items.Add(new VersionInstance());
				MainForm._wPreviousInstancesCombo.SelectedIndex = 0;

				foreach (var version in allVersions)
				{
					MainForm._wPreviousInstancesCombo.Properties.Items.Add(version);
				}

				// Subscribed after the initial selection, so setting index 0 above does not fire
				// the handler.
				MainForm._wPreviousInstancesCombo.SelectedIndexChanged += _wPreviousInstancesCombo_SelectedIndexChanged;
			}
		}
	}
}
