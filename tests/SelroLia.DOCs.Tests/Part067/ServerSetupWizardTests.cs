using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraWizard;
using Npgsql;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerConfig;
using SelroLia.DOCs.ServerSetup.Setup;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;
using static SelroLia.DOCs.Tests.Helpers.PostgreSql;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.Tests.Part067
{
    // The CAD stand-in the tests reference has its own SelroLia.Control.
    using Control = System.Windows.Forms.Control;

    using Application = System.Windows.Forms.Application;

    // The server setup wizard opened as its host opens it (MainFormFactory.CreateFromConfig on the
    // setup console's sample settings for a database of its own) and driven through its own
    // controls: its pages show the settings, an empty database name keeps Next from going on with
    // its message, and Finish runs 068's setup steps with the wizard's defaults (the administrator
    // linked too), which make the database.
    public class ServerSetupWizardTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "t22_wizard_" + Guid.NewGuid().ToString("N"));
        readonly string _database = "t22_wizard_" + Guid.NewGuid().ToString("N").Substring(0, 10);

        public ServerSetupWizardTests() => Directory.CreateDirectory(_folder);

        public void Dispose()
        {
            ClearServerCaches();
            NpgsqlConnection.ClearAllPools();
            Execute(ServerConnectionString, $"DROP DATABASE IF EXISTS \"{_database}\" WITH (FORCE)");
            Directory.Delete(_folder, true);
        }

        static T Find<T>(Control parent, string name) where T : Control =>
            parent.Controls.Find(name, true).OfType<T>().Single();

        // Runs the wizard as its host does. The message boxes the wizard shows are answered with their
        // default button and their texts kept in messages.
        static void Drive(Form wizard, List<string> messages, params Func<bool>[] steps) =>
            WizardDriver.Drive(wizard, () =>
            {
                foreach (var message in Application.OpenForms.OfType<XtraMessageBoxForm>().ToArray())
                {
                    messages.Add(message.MessageText);
                    message.DialogResult = message.AcceptButton?.DialogResult ?? DialogResult.OK;
                }
            }, steps);

        [Fact]
        public void PagesShowTheSettingsAnEmptyDatabaseNameStopsNextAndFinishMakesTheDatabase()
        {
            var wizard = (Form)MainFormFactory.CreateFromConfig(SetupConsole.WriteSettings(_folder, _database));
            var pages = Find<WizardControl>(wizard, "_wizardControl");
            var next = pages.Controls.OfType<Button>().Single(b => b.Text == pages.NextText);
            var databaseName = Find<ComboBoxEdit>(wizard, "_dbDatabaseSelect");
            var messages = new List<string>();
            var seen = new List<string>();
            int messagesBeforeEmptyName = -1;
            DateTime finishBy = DateTime.MaxValue;
            List<string> output = null;

            bool On(string page) => pages.SelectedPage?.Name == page;
            Func<bool> ClickNextOn(string page, Action check = null) => () =>
            {
                if (!On(page))
                    return false;
                seen.Add(page);
                check?.Invoke();
                Assert.True(next.Enabled, page + ": Next is disabled");
                next.PerformClick();
                return true;
            };

            // The servers' settings files the setup writes are put back afterwards.
            SetupConsole.Restoring(new string[0], () => Drive(wizard, messages,
                ClickNextOn("_wpWelcome", () =>
                {
                    Assert.True(Find<CheckEdit>(wizard, "_wSetupDatabaseCheck").Checked);
                    Assert.True(Find<CheckEdit>(wizard, "_wAppServerCheck").Checked);
                    Assert.True(Find<CheckEdit>(wizard, "_wFileServerCheck").Checked);
                    Assert.True(Find<CheckEdit>(wizard, "_wEventServiceCheck").Checked);
                }),
                ClickNextOn("_wpDatabaseServer", () =>
                {
                    Assert.Equal("PostgreSQL", Find<ComboBoxEdit>(wizard, "_dsPlatformSelect").Text);
                    Assert.Equal("127.0.0.1", Find<ComboBoxEdit>(wizard, "_dsServerSelect").Text);
                    Assert.Equal("5432", Find<ComboBoxEdit>(wizard, "_dsServerPortEdit").Text);
                    Assert.Equal("postgres", Find<TextEdit>(wizard, "_dsUserEdit").Text);
                }),
                // An empty database name: Next shows the rule's message and stays on the page.
                ClickNextOn("_wpDatabase", () =>
                {
                    Assert.Equal(_database, databaseName.Text);
                    databaseName.Text = string.Empty;
                    messagesBeforeEmptyName = messages.Count;
                }),
                ClickNextOn("_wpDatabase", () =>
                {
                    Assert.Equal(new[] { Texts.ForbidEmptyDBName }, messages.Skip(messagesBeforeEmptyName));
                    databaseName.Text = _database;
                }),
                ClickNextOn("_wpReferences"),
                ClickNextOn("_wpApplicationServer", () =>
                {
                    Assert.Equal("21321", Find<SpinEdit>(wizard, "_asPortEdit").Text);
                    Assert.True(Find<CheckEdit>(wizard, "_asLinkAdminCheck").Checked);
                }),
                ClickNextOn("_wpAutoUpdate"),
                ClickNextOn("_wpFileServer"),
                // A new database gets the file server's default storage.
                ClickNextOn("_wpFileServerStorages", () =>
                {
                    var storage = new SelroLia.DOCs.FileServerConfig.FileServerConfiguration().Storages.Single();
                    var row = Find<DevExpress.XtraGrid.GridControl>(wizard, "_fssStoragesGrid").Grid.Rows.Cast<DataGridViewRow>().Single();
                    Assert.Equal(new object[] { storage.Name, storage.Path }, new[] { row.Cells[0].Value, row.Cells[1].Value });
                }),
                ClickNextOn("_wpFileReferenceStorages"),
                ClickNextOn("_wpEventServer", () => finishBy = DateTime.Now.AddMinutes(20)),
                // The setup steps run; once they are done Next says Finish and closes the wizard.
                () =>
                {
                    Assert.True(DateTime.Now < finishBy, "The setup did not finish");
                    if (!On("_wpProcess") || next.Text != SelroLia.DOCs.ServerSetup.Properties.Resources.Finish || !next.Enabled)
                        return false;
                    output = Find<ListBoxControl>(wizard, "_pOutput").Items.Cast<object>().Select(o => o.ToString()).ToList();
                    next.PerformClick();
                    return true;
                }));

            Assert.Equal(new[] { Texts.ForbidEmptyDBName }, messages);
            Assert.Equal(2, seen.Count(p => p == "_wpDatabase"));
            Assert.Contains(output, line => line.Contains(SelroLia.DOCs.ServerSetup.Properties.Resources.SetupFinished));
            Assert.Contains(output, line => line.Contains(Texts.SettingAdministrator));
            Assert.DoesNotContain(output, line => line.StartsWith("[x]"));
            using (var info = new PostgreSqlDatabaseInfo("127.0.0.1", "postgres", "postgres", _database))
            {
                Assert.True(info.Exists && info.IsDOCsDatabase);
                Assert.Equal(FormatVersion.Database, info.DatabaseVersion);
            }
            Assert.True(wizard.IsDisposed);
        }

        // Without a settings file (the instance finder, 047, starts the host so, from the server's
        // folder) the host opens the wizard through the factory's registry start with no key: its
        // pages show the installed application server's own settings file (its database and port).
        [Fact]
        public void WithoutASettingsFileThePagesShowTheInstalledServersSettings()
        {
            using (new SettingsFileScope("ApplicationServerService.config", PathHelper.AppDataFolderType.Local))
            {
                new ServerConfiguration { Database = "installed_docs", Port = 21400 }.Save();
                var wizard = (Form)MainFormFactory.CreateFromRegistry(null, string.Empty);
                var pages = Find<WizardControl>(wizard, "_wizardControl");

                // Cancel asks whether to leave the setup: Yes.
                WizardDriver.Drive(wizard, () =>
                {
                    foreach (var message in Application.OpenForms.OfType<XtraMessageBoxForm>().ToArray())
                        message.DialogResult = DialogResult.Yes;
                }, () =>
                {
                    Assert.Equal("installed_docs", Find<ComboBoxEdit>(wizard, "_dbDatabaseSelect").Text);
                    Assert.Equal("21400", Find<SpinEdit>(wizard, "_asPortEdit").Text);
                    pages.Controls.OfType<Button>().Single(b => b.Text == pages.CancelText).PerformClick();
                    return true;
                });
                Assert.True(wizard.IsDisposed);
            }
        }
    }
}
