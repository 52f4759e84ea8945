/*
 * Drives the setup wizard's welcome page, where the user picks which components to set up
 * (database, application server, file servers, event service, file conversion) and may pick a
 * previously installed instance. Each component flag reads and writes its MainForm checkbox
 * directly, so the page keeps no state of its own, and the flags move to and from the registry or
 * a SetupConfiguration. Selecting a previous instance fills a description label, loading and
 * caching that instance's server list. AfterShow then loads the chosen instance's server settings
 * into MainForm.Settings, reinitializes the pages, and applies config and registry settings in
 * turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using DevExpress.XtraEditors;
using DevExpress.XtraWizard;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.Model.InstanceFinder;
using SelroLia.DOCs.ServerSetup.Actions;


namespace SelroLia.DOCs.ServerSetup
{
    public sealed partial class MainForm : XtraForm, IMainForm
    {
        #region Class :: WelcomePage

        private partial class WelcomePage : SetupWizardPage
        {
            #region Event handlers

            /// <summary>
            /// Rebuilds the description label text from scratch for the selected VersionInstance
            /// and clears it when nothing is selected or the instance has no ConfigurationKey.
            /// </summary>
            private void _wPreviousInstancesCombo_SelectedIndexChanged(object sender, EventArgs e)
            {
                if (MainForm._wPreviousInstancesCombo.SelectedItem == null)
                {
                    MainForm._wPreviousInstanceDescriptionLabel.Text = string.Empty;
                    return;
                }

                var description = string.Empty;

                var returnedInstance = MainForm._wPreviousInstancesCombo.SelectedItem as VersionInstance;

                if (returnedInstance.ConfigurationKey == null)
                {
                    MainForm._wPreviousInstanceDescriptionLabel.Text = string.Empty;
                    return;
                }

                if (returnedInstance.ServersConfiguration == null)
                {
                    // Reads the server list only once per instance and stores it on the instance,
                    // so reselecting the same entry reuses it; the list passed holds just this
                    // instance's key.
                    returnedInstance.ServersConfiguration = DOCsInstanceInformationProvider.GetServersInfosFromRegistry(new List<ConfigurationKeyInfo>(1) { returnedInstance.ConfigurationKey }, null);
                }

                // Each line of the description is added only when its value is present, so an
                // instance with no known data yields an empty label.
                if (!string.IsNullOrEmpty(returnedInstance.ConfigurationKey.SetupDirectory))
                {
                    description = Properties.Resources.Path + " " + returnedInstance.ConfigurationKey.SetupDirectory + Environment.NewLine;
                }

                // Only the first application server entry supplies the database platform, server
                // and database name.
                var appServerInfo = returnedInstance.ServersConfiguration.Where(x => x.ServerType == ServerConfigurationTypes.ApplicationServer)
                    .FirstOrDefault();

                if (appServerInfo != null)
                {
                    description +=
                        Properties.Resources.DatabasePlatform + " " + appServerInfo.Platform + Environment.NewLine;

                    if (!string.IsNullOrEmpty(appServerInfo.SqlServer))
                    {
                        description += Properties.Resources.DatabaseServerName + " " + appServerInfo.SqlServer +
                                       Environment.NewLine;
                    }

                    if (!string.IsNullOrEmpty(appServerInfo.Database))
                    {
                        description +=
                            Properties.Resources.DatabaseLabel + " " + appServerInfo.Database + Environment.NewLine;
                    }
                }

                // Ports come from every server entry except the events server; duplicates across
                // servers are kept.
                var ports = new List<int>(4);

                foreach (var configuration in returnedInstance.ServersConfiguration.Where(x => x.ServerType != ServerConfigurationTypes.EventsServer))
                {
                    ports.AddRange(configuration.AllPorts.ToList());
                }

                if (ports.Count > 0)
                {
                    // Sorting is on the text form of each port, not its numeric value, so 8080, 80
                    // and 443 appear as "443, 80, 8080".
                    description += Properties.Resources.Ports + " " + string.Join(", ", ports.OrderBy(x => x.ToString()).ToArray()) + Environment.NewLine;
                }

                MainForm._wPreviousInstanceDescriptionLabel.Text = description;
            }

            #endregion


            #region Method :: Member

            public override void Initialize()
            {
                // The start-services option is enabled only if at least one service component is
                // selected; choosing the database alone leaves it disabled. Only Enabled changes
                // here; its checked state is left as it is.
                MainForm._wStartServicesCheck.Enabled = SetupApplicationServer || SetupFileServer || SetupCachingFileServer || SetupEventService || SetupFileConversionServer;
            }

            #endregion


            #region Property :: Member

            public override BaseWizardPage Page => MainForm._wpWelcome;

            public override PageType Type => PageType.Welcome;

            /// <summary>
            /// The page is skipped entirely in a custom setup.
            /// </summary>
            public override bool Visible => !MainForm.CustomSetup;

            /// <summary>
            /// These flags have no backing field: getting or setting one reads or changes the
            /// matching checkbox, so the UI and the flag can never disagree.
            /// </summary>
            public bool SetupDatabase
            {
                get { return MainForm._wSetupDatabaseCheck.Checked; }
                set
                {
                    MainForm._wSetupDatabaseCheck.Checked = value;
                }
            }

            public bool SetupApplicationServer
            {
                get { return MainForm._wAppServerCheck.Checked; }
                set
                {
                    MainForm._wAppServerCheck.Checked = value;
                }
            }

            public bool SetupFileServer
            {
                get { return MainForm._wFileServerCheck.Checked; }
                set
                {
                    MainForm._wFileServerCheck.Checked = value;
                }
            }

            public bool SetupCachingFileServer
            {
                get { return MainForm._wCachingFileServerCheck.Checked; }
                set
                {
                    MainForm._wCachingFileServerCheck.Checked = value;
                }
            }

            public bool SetupFileConversionServer
            {
                get { return MainForm._wFileConversionServiceCheck.Checked; }
                set
                {
                    MainForm._wFileConversionServiceCheck.Checked = value;
                }
            }

            public bool SetupEventService
            {
                get { return MainForm._wEventServiceCheck.Checked; }
                set
                {
                    MainForm._wEventServiceCheck.Checked = value;
                }
            }

            public bool StartServices
            {
                get { return MainForm._wStartServicesCheck.Checked; }
                set
                {
                    MainForm._wStartServicesCheck.Checked = value;
                }
            }

            /// <summary>
            /// The event service depends on the application server: turning the latter off also
            /// clears and disables the event-service option, and turning it on only re-enables the
            /// option without checking it.
            /// </summary>
            private void OnSetupApplicationServerCheckChanged(object sender, EventArgs e)
            {
                if (SetupApplicationServer)
                {
                    MainForm._wEventServiceCheck.Enabled = true;
                }
                else
                {
                    SetupEventService = false;
                    MainForm._wEventServiceCheck.Enabled = false;
                }
            }

            #endregion


            #region Method :: Override

            /// <summary>
            /// Each flag falls back to the checkbox's current state when the registry value is
            /// absent. The application server flag is stored under the name "SetupServer". The
            /// event service is assigned before the application server, so an off application
            /// server flag can still clear it through OnSetupApplicationServerCheckChanged.
            /// </summary>
            public override void LoadSettings(RegistryKey settingsKey)
            {
                SetupDatabase =                   GetValue(settingsKey, "SetupDatabase", SetupDatabase);
                SetupEventService =               GetValue(settingsKey, "SetupEventService", SetupEventService);
                SetupApplicationServer =          GetValue(settingsKey, "SetupServer", SetupApplicationServer);
                SetupFileServer =                 GetValue(settingsKey, "SetupFileServer", SetupFileServer);
                SetupCachingFileServer =          GetValue(settingsKey, "SetupCachingFileServer", SetupCachingFileServer);
                StartServices =                   GetValue(settingsKey, "StartServices", StartServices);
                SetupFileConversionServer =       GetValue(settingsKey, "SetupFileConversionServer", SetupFileConversionServer);
            }

            /// <summary>
            /// Takes every flag from settings.Switches; the file conversion flag there is named
            /// SetupFileConversionService.
            /// </summary>
            public override void LoadSettings(SetupConfiguration settings)
            {
                SetupDatabase =             settings.Switches.SetupDatabase;
                SetupEventService =         settings.Switches.SetupEventService;
                SetupApplicationServer =    settings.Switches.SetupApplicationServer;
                SetupFileServer =           settings.Switches.SetupFileServer;
                SetupCachingFileServer =    settings.Switches.SetupCachingFileServer;
                StartServices =             settings.Switches.StartServices;
                SetupFileConversionServer = settings.Switches.SetupFileConversionService;
            }

            /// <summary>
            /// Uses the same value names that the registry LoadSettings reads; RegistryKey.SetValue
            /// stores these booleans as string values.
            /// </summary>
            public override void SaveSettings(RegistryKey settingsKey)
            {
                settingsKey.SetValue("SetupDatabase", SetupDatabase);
                settingsKey.SetValue("SetupServer", SetupApplicationServer);
                settingsKey.SetValue("SetupFileServer", SetupFileServer);
                settingsKey.SetValue("SetupCachingFileServer", SetupCachingFileServer);
                settingsKey.SetValue("SetupEventService", SetupEventService);
                settingsKey.SetValue("StartServices", StartServices);
                settingsKey.SetValue("SetupFileConversionServer", SetupFileConversionServer);
            }

            /// <summary>
            /// Mirrors the SetupConfiguration LoadSettings, writing each checkbox state back into
            /// settings.Switches.
            /// </summary>
            public override void SaveSettings(SetupConfiguration settings)
            {
                settings.Switches.SetupDatabase = SetupDatabase;
                settings.Switches.SetupEventService = SetupEventService;
                settings.Switches.SetupApplicationServer = SetupApplicationServer;
                settings.Switches.SetupFileServer = SetupFileServer;
                settings.Switches.SetupCachingFileServer = SetupCachingFileServer;
                settings.Switches.StartServices = StartServices;
                settings.Switches.SetupFileConversionService = SetupFileConversionServer;
            }

            /// <summary>
            /// Always returns true; with no selected instance or no configuration key it does
            /// nothing beyond possibly forcing the database flag.
            /// </summary>
            public override bool AfterShow()
            {
                if (MainForm._wPreviousInstancesCombo.SelectedItem == null)
                {
                    return true;
                }

                var returnedInstance = MainForm._wPreviousInstancesCombo.SelectedItem as VersionInstance;

                // A non-empty setup product name forces database setup on; this runs before the
                // configuration key check, so it holds even for an instance without one.
                if (!string.IsNullOrEmpty(MainForm._setupProductName))
                {
                    SetupDatabase = true;
                }

                if (returnedInstance.ConfigurationKey == null)
                {
                    return true;
                }

                // ServersConfiguration is expected to be already filled, as the selection handler
                // does when an instance is chosen.
                var appServerInfo = returnedInstance.ServersConfiguration.Where(x => x.ServerType == ServerConfigurationTypes.ApplicationServer)
                .FirstOrDefault();

                if (appServerInfo != null)
                {
                    // For each server type only the first matching entry is used, and its own
                    // registry key is the source for that server's settings.
                    MainForm.Settings.AppServerConfig.LoadFrom(appServerInfo.Key.Key);
                }

              
                var fileServerInfo = returnedInstance.ServersConfiguration.Where(x => x.ServerType == ServerConfigurationTypes.FileServer)
                    .FirstOrDefault();

                if (fileServerInfo != null)
                {
                    MainForm.Settings.FileServerConfig.LoadFrom(fileServerInfo.Key.Key);
                }


                var cachingFileServerInfo = returnedInstance.ServersConfiguration.Where(x => x.ServerType == ServerConfigurationTypes.CachingFileServer)
                    .FirstOrDefault();

                if (cachingFileServerInfo != null)
                {
                    MainForm.Settings.CachingFileServerConfig.LoadFrom(cachingFileServerInfo.Key.Key);
                }

                
                var eventServiceInfo = returnedInstance.ServersConfiguration.Where(x => x.ServerType == ServerConfigurationTypes.EventsServer)
                    .FirstOrDefault();

                if (eventServiceInfo != null)
                {
                    MainForm.Settings.EventServerConfig.LoadFrom(eventServiceInfo.Key.Key);
                }

                // Pages are reinitialized first, then the collected MainForm.Settings are applied,
                // and the instance's registry settings are loaded last.
                MainForm._pages.Initialize();

                MainForm.LoadConfigSettings(MainForm.Settings);

                MainForm.LoadRegistrySettings(returnedInstance.ConfigurationKey.Key);

                // Marks the form as initialized only after the previous instance's settings have
                // been fully applied.
                MainForm._initialized = true;

                return true;
            }

            #endregion
        }

        #endregion


        #region Enum :: PageType

        /// <summary>
        /// Identifies each wizard page kind; Count is not a page but equals the number of kinds
        /// listed before it (16), as long as new kinds are added above it.
        /// </summary>
        private enum PageType
        {
            Welcome,
            DatabaseServer,
            Database,
            SqlJob,
            References,
            UndoCheckOut,
            ApplicationServer,
            AutoUpdate,
            FileServer,
            CachingFileServer,
            FileServerStorages,
            FileReferenceStorages,
            EventServer,
            FileConversionServer,
            Process,
            Finish,
            Count,
        }

        #endregion
    }
}
