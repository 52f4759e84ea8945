/*
 * Lets the user edit database connection settings. Each property reads and writes
 * DdoSettings.Database, except SchemaName, which lives on DdoSettings itself. A setter stores a
 * value and raises PropertyChanged only when the value differs from the stored one. The CanEdit
 * flags hold no state and are worked out from Platform and UseWindowsIdentity each time they are
 * read, so those two setters also raise notifications for the flags that depend on them. Two
 * commands fill folder paths from a folder browser dialog, and Initialize builds the platform list
 * for the combo box.
 */
using DevExpress.Mvvm;
using DevExpress.Mvvm.DataAnnotations;
using System;
using System.Linq;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DbObfuscatorUI.Common;
using SelroLia.DOCs.DbObfuscatorUI.Extensions;
using DatabaseServerType = SelroLia.DOCs.Common.DatabaseServerType;

namespace SelroLia.DOCs.DbObfuscatorUI.ViewModels
{
    public class DatabasePropertiesViewModel : DdoViewModel
    {
        /// <summary>
        /// The service is looked up on every access and a service registered on a parent view model
        /// is preferred, so this child view can use a dialog service that the main view provides.
        /// </summary>
        private IFolderBrowserDialogService FolderBrowserDialogService
            => GetService<IFolderBrowserDialogService>(ServiceSearchMode.PreferParents);

        /// <summary>
        /// This stays null until Initialize fills it.
        /// </summary>
        public ComboBoxItem<DatabaseServerType>[] Platforms { get; set; }

        public DatabaseServerType Platform
        {
            get => DdoSettings.Database.Platform;
            set
            {
                if (DdoSettings.Database.Platform != value)
                {
                    DdoSettings.Database.Platform = value;

                    // Every CanEdit flag depends on Platform, so all of them are raised together
                    // here. A new flag that depends on the platform must be added to this list, or
                    // the view keeps showing a stale enabled state.
                    RaisePropertiesChanged(nameof(Platform),
                        nameof(CanEditUseWindowsIdentity),
                        nameof(CanEditUserLoginSettins),
                        nameof(CanEditDatabasePassword),
                        nameof(CanEditServerHomePath),
                        nameof(CanEditSchemaName));
                }
            }
        }

        public string Server
        {
            get => DdoSettings.Database.Server;
            set
            {
                // The inequality check stops a binding that writes back the same text from raising
                // PropertyChanged again. The setters below follow the same pattern.
                if (DdoSettings.Database.Server != value)
                {
                    DdoSettings.Database.Server = value;
                    RaisePropertyChanged(nameof(Server));
                }
            }
        }

        public int Port
        {
            get => DdoSettings.Database.Port;
            set
            {
                if (DdoSettings.Database.Port != value)
                {
                    DdoSettings.Database.Port = value;
                    RaisePropertyChanged(nameof(Port));
                }
            }
        }

        public string DatabaseName
        {
            get => DdoSettings.Database.DatabaseName;
            set
            {
                if (DdoSettings.Database.DatabaseName != value)
                {
                    DdoSettings.Database.DatabaseName = value;
                    RaisePropertyChanged(nameof(DatabaseName));
                }
            }
        }

        public bool UseWindowsIdentity
        {
            get => DdoSettings.Database.UseWindowsIdentity;
            set
            {
                if (DdoSettings.Database.UseWindowsIdentity != value)
                {
                    DdoSettings.Database.UseWindowsIdentity = value;

                    // CanEditUserLoginSettins also reads UseWindowsIdentity, so it is raised
                    // alongside it.
                    RaisePropertiesChanged(nameof(UseWindowsIdentity),
                        nameof(CanEditUserLoginSettins));
                }
            }
        }

        /// <summary>
        /// Only SQL Server offers the Windows identity choice. For any other platform the checkbox
        /// value is kept but cannot be edited.
        /// </summary>
        public bool CanEditUseWindowsIdentity => Platform == DatabaseServerType.SqlServer;

        public string User
        {
            get => DdoSettings.Database.User;
            set
            {
                if (DdoSettings.Database.User != value)
                {
                    DdoSettings.Database.User = value;
                    RaisePropertyChanged(nameof(User));
                }
            }
        }

        public string Password
        {
            get => DdoSettings.Database.Password;
            set
            {
                if (DdoSettings.Database.Password != value)
                {
                    DdoSettings.Database.Password = value;
                    RaisePropertyChanged(nameof(Password));
                }
            }
        }

        /// <summary>
        /// For example, SqlServer with UseWindowsIdentity true gives false. SqlServer with it false
        /// gives true. Any other platform gives true whatever the flag holds.
        /// </summary>
        public bool CanEditUserLoginSettins => Platform != DatabaseServerType.SqlServer || !UseWindowsIdentity;

        public string DatabasePassword
        {
            get => DdoSettings.Database.DatabasePassword;
            set
            {
                if (DdoSettings.Database.DatabasePassword != value)
                {
                    DdoSettings.Database.DatabasePassword = value;
                    RaisePropertyChanged(nameof(DatabasePassword));
                }
            }
        }

        /// <summary>
        /// The separate database password can be edited only for Firebird.
        /// </summary>
        public bool CanEditDatabasePassword => Platform == DatabaseServerType.Firebird;

        public string DatabaseFolder
        {
            get => DdoSettings.Database.DatabaseFolder;
            set
            {
                if (DdoSettings.Database.DatabaseFolder != value)
                {
                    DdoSettings.Database.DatabaseFolder = value;
                    RaisePropertyChanged(nameof(DatabaseFolder));
                }
            }
        }

        public string ServerHomePath
        {
            get => DdoSettings.Database.ServerHomePath;
            set
            {
                if (DdoSettings.Database.ServerHomePath != value)
                {
                    DdoSettings.Database.ServerHomePath = value;
                    RaisePropertyChanged(nameof(ServerHomePath));
                }
            }
        }

        public bool CanEditServerHomePath =>
            Platform.OneOf(DatabaseServerType.PostgreSql, DatabaseServerType.Firebird);

        /// <summary>
        /// Unlike its neighbours, this property is stored on DdoSettings directly and not under
        /// Database.
        /// </summary>
        public string SchemaName
        {
            get => DdoSettings.SchemaName;
            set
            {
                if (DdoSettings.SchemaName != value)
                {
                    DdoSettings.SchemaName = value;
                    RaisePropertyChanged(nameof(SchemaName));
                }
            }
        }

        public bool CanEditSchemaName => Platform == DatabaseServerType.PostgreSql;

        [Command]
        public void GetServerHomeFolderPath()
        {
            // If the dialog is cancelled, ServerHomePath keeps its old value. On confirm, the
            // assignment goes through the property setter, so the view is notified.
            if (FolderBrowserDialogService.ShowDialog())
            {
                ServerHomePath = FolderBrowserDialogService.ResultPath;
            }
        }

        [Command]
        public void GetDatabaseFolderPath()
        {
            // This uses the same dialog service instance as the server home path command, and a
            // cancelled dialog changes nothing.
            if (FolderBrowserDialogService.ShowDialog())
            {
                DatabaseFolder = FolderBrowserDialogService.ResultPath;
            }
        }

        public override void Initialize()
        {
            // One combo item is built for each DatabaseServerType value, in the order
            // Enum.GetValues returns them, which is sorted by underlying value. The display text
            // for each item comes from AsString.
            Platforms = Enum.GetValues(typeof(DatabaseServerType)).OfType<DatabaseServerType>()
                .Select(d => new ComboBoxItem<DatabaseServerType>(d, v => v.AsString()))
                .ToArray();
            // The view has bound the list before the window's Loaded runs this.
            RaisePropertyChanged(nameof(Platforms));
        }
    }
}
