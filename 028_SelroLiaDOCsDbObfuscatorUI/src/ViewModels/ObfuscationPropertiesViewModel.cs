using System;
using System.ComponentModel;
using System.Linq;
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DbObfuscatorCore;
using SelroLia.DOCs.DbObfuscatorCore.Enums;
using SelroLia.DOCs.DbObfuscatorUI.Common;
using SelroLia.DOCs.DbObfuscatorUI.Extensions;

namespace SelroLia.DOCs.DbObfuscatorUI.ViewModels
{
	public class ObfuscationPropertiesViewModel : DdoViewModel
	{
		/// <summary>
		/// Each access of these service properties does a fresh lookup that prefers services
		/// registered on parent views; the commands below call the result without a null check.
		/// </summary>
		public IMessageBoxService MessageBoxService => GetService<IMessageBoxService>(ServiceSearchMode.PreferParents);
		public IFolderBrowserDialogService FolderBrowserDialogService => GetService<IFolderBrowserDialogService>(ServiceSearchMode.PreferParents);
		public IOpenFileDialogService OpenFileDialogService => GetService<IOpenFileDialogService>(ServiceSearchMode.PreferParents);
		public SelroLia.DOCs.DbObfuscatorUI.Common.ISettingsManager SettingsManager => GetService<SelroLia.DOCs.DbObfuscatorUI.Common.ISettingsManager>(ServiceSearchMode.PreferParents);

		public ComboBoxItem<ObfuscateMode>[] ObfuscateModeValues { get; private set; }

		/// <summary>
		/// Like every setter in this class, this writes straight into DdoSettings and notifies only
		/// on an actual change; strings compare by value, so null to empty still counts as a
		/// change.
		/// </summary>
		public string Name
		{
			get { return DdoSettings.Name; }
			set
			{
				if (DdoSettings.Name != value)
				{
					DdoSettings.Name = value;
					RaisePropertyChanged(nameof(Name));
				}
			}
		}

		public bool DirectMode
		{
			get { return DdoSettings.DirectMode; }
			set
			{
				if (DdoSettings.DirectMode != value)
				{
					DdoSettings.DirectMode = value;
					RaisePropertyChanged(nameof(DirectMode));
				}
			}
		}

		/// <summary>
		/// The notification is raised after both DdoSettings writes, so listeners see the mode and
		/// the reset flag together.
		/// </summary>
		public ObfuscateMode ObfuscateMode
		{
			get { return DdoSettings.ObfuscateMode; }
			set
			{
				if (DdoSettings.ObfuscateMode != value)
				{
					DdoSettings.ObfuscateMode = value;
					// AllowNoDocsDatabase is recomputed on every mode change. It was true only for a
					// numbers/dates/times mode, which this version's ObfuscateMode does not have:
					// every mode it offers works on a product database.
					DdoSettings.AllowNoDocsDatabase = false;
					RaisePropertyChanged(nameof(ObfuscateMode));
				}
			}
		}

		/// <summary>
		/// There is no setter because the value lives on DdoSettings.Database; the view learns of
		/// changes only through DatabasePlatformPropertyChanged.
		/// </summary>
		public DatabaseServerType Platform
		{
			get { return DdoSettings.Database.Platform; }
		}

		public bool DropBackup
		{
			get { return DdoSettings.DropBackup; }
			set
			{
				if (DdoSettings.DropBackup != value)
				{
					DdoSettings.DropBackup = value;
					RaisePropertyChanged(nameof(DropBackup));
				}
			}
		}

		public bool DropDdoDatabase
		{
			get { return DdoSettings.DropDdoDatabase; }
			set
			{
				if (DdoSettings.DropDdoDatabase != value)
				{
					DdoSettings.DropDdoDatabase = value;
					RaisePropertyChanged(nameof(DropDdoDatabase));
				}
			}
		}

		public string DdoDatabaseName
		{
			get { return DdoSettings.DdoDatabaseName; }
			set
			{
				if (DdoSettings.DdoDatabaseName != value)
				{
					DdoSettings.DdoDatabaseName = value;
					RaisePropertyChanged(nameof(DdoDatabaseName));
				}
			}
		}

		public string BackupFolder
		{
			get { return DdoSettings.BackupFolder; }
			set
			{
				if (DdoSettings.BackupFolder != value)
				{
					DdoSettings.BackupFolder = value;
					RaisePropertyChanged(nameof(BackupFolder));
				}
			}
		}

		public string SqlServerObfuscators
		{
			get { return DdoSettings.SqlServerObfuscators; }
			set
			{
				if (DdoSettings.SqlServerObfuscators != value)
				{
					DdoSettings.SqlServerObfuscators = value;
					RaisePropertyChanged(nameof(SqlServerObfuscators));
				}
			}
		}

		public bool CanEditSqlServerObfuscators => Platform == DatabaseServerType.SqlServer;

		public bool CreateBackup
		{
			get { return DdoSettings.CreateBackup; }
			set
			{
				if (DdoSettings.CreateBackup != value)
				{
					DdoSettings.CreateBackup = value;
					RaisePropertyChanged(nameof(CreateBackup));
				}
			}
		}

		public bool RebuildSequences
		{
			get { return DdoSettings.RebuildSequences; }
			set
			{
				if (DdoSettings.RebuildSequences != value)
				{
					DdoSettings.RebuildSequences = value;
					RaisePropertyChanged(nameof(RebuildSequences));
				}
			}
		}

		public bool RecompileOracleTriggers
		{
			get { return DdoSettings.RecompileOracleTriggers; }
			set
			{
				if (DdoSettings.RecompileOracleTriggers != value)
				{
					DdoSettings.RecompileOracleTriggers = value;
					RaisePropertyChanged(nameof(RecompileOracleTriggers));
				}
			}
		}

		/// <summary>
		/// Trigger recompilation is editable only for Oracle databases.
		/// </summary>
		public bool CanEditRecompileOracleTriggers => Platform == DatabaseServerType.Oracle;

		public bool PerformMaintenanceActions
		{
			get { return DdoSettings.PerformMaintenanceActions; }
			set
			{
				if (DdoSettings.PerformMaintenanceActions != value)
				{
					DdoSettings.PerformMaintenanceActions = value;
					RaisePropertyChanged(nameof(PerformMaintenanceActions));
				}
			}
		}

		public string SourceDatabaseName
		{
			get { return DdoSettings.SourceDatabaseName; }
			set
			{
				if (DdoSettings.SourceDatabaseName != value)
				{
					DdoSettings.SourceDatabaseName = value;
					RaisePropertyChanged(nameof(SourceDatabaseName));
				}
			}
		}

		/// <summary>
		/// Оповещает автоматически зависимое свойство DdoSettings.Database.Platform.
		/// </summary>
		public void DatabasePlatformPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// The same name serves as both the filter and the raised name because this property
			// mirrors DdoSettings.Database.Platform under that name; other properties of the
			// sender are ignored.
			var sourcePropertyName = nameof(Platform);
			if (e.PropertyName == sourcePropertyName)
			{
				RaisePropertyChanged(sourcePropertyName);
			}
		}

		[Command]
		public void OpenBackupFolderPath()
		{
			// A cancelled dialog returns false and leaves BackupFolder unchanged; assigning
			// through the property triggers the change notification.
			if (FolderBrowserDialogService.ShowDialog())
			{
				BackupFolder = FolderBrowserDialogService.ResultPath;
			}
		}

		[Command]
		public void OpenSqlServerObfuscatorsFilePath()
		{
			if (OpenFileDialogService.ShowDialog())
			{
				// The selected file is stored as its full path through GetFullName; cancelling
				// keeps the previous path.
				SqlServerObfuscators = OpenFileDialogService.File.GetFullName();
			}
		}

		/// <summary>
		/// Receives the new checkbox state, so only switching direct mode on asks for confirmation;
		/// switching it off needs none.
		/// </summary>
		[Command]
		public void CheckObfuscationDirectMode(bool directModeIsEnabled)
		{
			if (directModeIsEnabled)
			{
				var enableObfuscationDirectModeWarning = Properties.Resources.DirectModeEnableWarning + Environment.NewLine + Properties.Resources.DirectModeEnableQuestion;
				// No is the default result; a No answer switches direct mode back off through the
				// property so the bound checkbox unticks, while any other answer leaves it on.
				if (MessageBoxService.ShowMessage(enableObfuscationDirectModeWarning, Properties.Resources.Warning, MessageButton.YesNo, MessageIcon.Warning, MessageResult.No) == MessageResult.No)
				{
					DirectMode = false;
				}
			}
		}

		public override void Initialize()
		{
			// Enum.GetValues returns the values in ascending numeric order, so the combo box lists
			// modes in that order; OfType turns the untyped array into typed values.
			ObfuscateModeValues = Enum.GetValues(typeof(ObfuscateMode)).OfType<ObfuscateMode>().Select(o => new ComboBoxItem<ObfuscateMode>(o, v => v.AsString())).ToArray();
			// The view has bound the list before the window's Loaded runs this.
			RaisePropertyChanged(nameof(ObfuscateModeValues));

			if (String.IsNullOrWhiteSpace(SqlServerObfuscators) || !System.IO.File.Exists(SqlServerObfuscators))
			{
				SqlServerObfuscators = SettingsManager.DefaultSqlServerObfuscatorsPath;
			}
		}
	}
}
