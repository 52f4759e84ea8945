/*
 * Tests the instance setup program against a generated installer package. The constructor writes
 * App.msi with Property, Binary, Component, Upgrade and Shortcut tables under a fresh upgrade
 * code. Dispose removes the instances' registry tree under that code and the temporary folder.
 * Dialog tests run SetupInstanceForm in a message loop through RunDialog, while the others call
 * Installations.PrepareToRun directly, list Instances from the registry, or start the built
 * program as a separate process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using SetupInstanceForm;
using WindowsInstaller;
using Xunit;

namespace SelroLia.DOCs.Tests.Part003
{
    // The CAD stand-in the tests reference has its own SelroLia.Control.
    using Control = System.Windows.Forms.Control;

    using Application = System.Windows.Forms.Application;

    // The setup program of 003 over a package in the Windows Installer stand-in's format; instances
    // are registered in Mono's registry under a fresh upgrade code that each test removes again.
    [Collection(Part052.RegistryCollection.Name)]
    public class SetupInstanceFormTests : IDisposable
    {
        /// <summary>
        /// Fixed codes of the source package, so a prepared copy can be checked for replacing them.
        /// </summary>
        const string SourceProductCode = "{33333333-3333-3333-3333-333333333333}";
        const string SourcePackageCode = "{11111111-1111-1111-1111-111111111111}";
        const string SourceComponentId = "{44444444-4444-4444-4444-444444444444}";

        readonly string _folder = Path.Combine(Path.GetTempPath(), "setup003" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Braced, upper-case upgrade code made new for each test instance, so registry entries
        /// under it belong to this test alone.
        /// </summary>
        readonly string _upgradeCode = Guid.NewGuid().ToString("B").ToUpper();

        public SetupInstanceFormTests()
        {
            Directory.CreateDirectory(_folder);
            var package = new MsiPackage();
            package.Summary[3] = "App";
            package.Summary[9] = SourcePackageCode;
            // These properties are what a prepared copy is checked against. App becomes "App
            // (instance)" in ProductName and PRODUCTDIRECTORY, ProductRegistry gains ".instance",
            // and both codes are replaced.
            var property = package.AddTable("Property", 1, "Property", "Value");
            property.AddRow("UpgradeCode", _upgradeCode);
            property.AddRow("ProductCode", SourceProductCode);
            property.AddRow("ProductName", "App");
            property.AddRow("ProductVersion", "1.2");
            property.AddRow("ProductRegistry", @"SOFTWARE\IxviVel\App");
            property.AddRow("PRODUCTDIRECTORY", "App");
            property.AddRow("InstanceNamePolicy", "Latin");
            package.AddTable("Binary", 1, "Name", "Data").StreamColumns.Add("Data");
            package.AddTable("Component", 1, "Component", "ComponentId").AddRow("Main", SourceComponentId);
            package.AddTable("Upgrade", 2, "UpgradeCode", "VersionMin", "ActionProperty").AddRow(_upgradeCode, "0.0", "OLDVERSION");
            package.AddTable("Shortcut", 1, "Shortcut", "Name").AddRow("Start", "APP|App");
            package.Save(Path.Combine(_folder, "App.msi"));
        }

        public void Dispose()
        {
            // The false argument keeps a missing tree from throwing when a test registered
            // nothing.
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                hklm.DeleteSubKeyTree(@"SOFTWARE\IxviVel\Instanсes\" + _upgradeCode, false);
            // An IOException while deleting the folder is swallowed, so cleanup does not fail the
            // test.
            try { Directory.Delete(_folder, true); } catch (IOException) { }
        }

        // Runs the dialog as Program.Main does; script gets the form once it is shown and clicks
        // through it. Message boxes it raises are closed and counted.
        static int RunDialog(SetupInstanceForm.SetupInstanceForm form, Action<SetupInstanceForm.SetupInstanceForm> script)
        {
            // Counts every other form the timer closes; these are the message boxes the dialog
            // raises.
            int messages = 0;
            using (var closer = new Timer { Interval = 200 })
            {
                // Every 200 ms each open form other than the dialog is closed and counted. ToArray
                // copies the list first, since closing a form removes it from OpenForms.
                closer.Tick += (s, e) =>
                {
                    foreach (var other in Application.OpenForms.Cast<Form>().Where(x => x != form).ToArray())
                    {
                        messages++;
                        other.Close();
                    }
                };
                // The script runs on the UI thread once the form is shown. If the form is still
                // visible afterwards, the loop is ended so the test does not hang.
                form.Shown += (s, e) =>
                {
                    closer.Start();
                    script(form);
                    if (form.Visible)
                        Application.ExitThread();
                };
                Application.Run(form);
            }
            return messages;
        }

        /// <summary>
        /// Searches the whole control tree by name; Single throws if the name is missing or
        /// repeated.
        /// </summary>
        static T Control<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>
        /// Chooses the other-client option, types the name and clicks OK, as a user would.
        /// </summary>
        static void Ok(Form form, string name)
        {
            Control<RadioButton>(form, "_otherClientRadioButton").Checked = true;
            Control<TextBox>(form, "_clientNameTextBox").Text = name;
            Control<Button>(form, "_okButton").PerformClick();
        }

        [Fact]
        public void DialogRefusesEmptyAndInvalidInstanceNames()
        {
            var pars = new Parameters(_folder);
            var form = new SetupInstanceForm.SetupInstanceForm(new Instances(pars.SourceUpgradeCode, pars.SourceProductPlatform), pars);
            var accepted = 0;
            form.OkButtunClick += name => accepted++;

            // The empty name and "Office-2" with its hyphen should each raise one message box and
            // no OkButtunClick, giving two messages and zero accepted.
            int messages = RunDialog(form, f =>
            {
                Ok(f, "");
                Ok(f, "Office-2");
            });

            Assert.Equal(2, messages);
            Assert.Equal(0, accepted);
            Assert.NotEqual(DialogResult.OK, form.DialogResult);
        }

        [Fact]
        public void ValidNamePreparesCopyWithNewCodesAndRegistersInstance()
        {
            var pars = new Parameters(_folder);
            var form = new SetupInstanceForm.SetupInstanceForm(new Instances(pars.SourceUpgradeCode, pars.SourceProductPlatform), pars);
            // The handler does what the host does on OK: it stores the name and prepares the copy.
            form.OkButtunClick += name =>
            {
                pars.InstanceName = name;
                new Installations(pars).PrepareToRun();
            };

            // "Office_2" passes validation, so no message box appears and the dialog ends with OK.
            int messages = RunDialog(form, f => Ok(f, "Office_2"));

            try
            {
                Assert.Equal(0, messages);
                Assert.Equal(DialogResult.OK, form.DialogResult);
                // The copy is written to a path other than the source package's.
                Assert.NotEqual(Path.Combine(_folder, "App.msi"), pars.DestMsiFile);
                var copy = MsiPackage.Load(pars.DestMsiFile);
                var property = copy.GetTable("Property");
                // Local helper that reads the Value column of the Property row with the given
                // name.
                string Value(string name) => property.Value(property.FindRow("Property", name), "Value");

                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var entry = hklm.OpenSubKey(@"SOFTWARE\IxviVel\Instanсes\" + _upgradeCode + @"\Office_2"))
                using (var guids = entry.OpenSubKey("Guids"))
                {
                    // Naming properties carry the instance: "App (Office_2)", ProductRegistry with
                    // ".Office_2", and a new Instance property. The new codes in the copy match
                    // the registry entry, and the source package code is kept there as
                    // SourcePackageCode.
                    Assert.Equal("App (Office_2)", Value("ProductName"));
                    Assert.Equal("Office_2", Value("Instance"));
                    Assert.Equal(@"SOFTWARE\IxviVel\App.Office_2", Value("ProductRegistry"));
                    Assert.Equal("App (Office_2)", Value("PRODUCTDIRECTORY"));
                    Assert.NotEqual(SourceProductCode, Value("ProductCode"));
                    Assert.NotEqual(_upgradeCode, Value("UpgradeCode"));
                    Assert.Equal(Value("ProductCode"), entry.GetValue("ProductCode"));
                    Assert.Equal(Value("UpgradeCode"), entry.GetValue("UpgradeCode"));
                    Assert.Equal(Value("UpgradeCode"), copy.GetTable("Upgrade").Rows.Single()[0]);
                    Assert.NotEqual(SourcePackageCode, copy.Summary[9]);
                    Assert.Equal(copy.Summary[9], entry.GetValue("PackageCode"));
                    Assert.Equal(SourcePackageCode, entry.GetValue("SourcePackageCode"));
                    Assert.Equal("App (Office_2)", copy.Summary[3]);
                    Assert.Equal("APP|App (Office_2)", copy.GetTable("Shortcut").Rows.Single()[1]);
                    // The registry's Guids key maps the source component id to the new one written
                    // into the copy.
                    Assert.Equal(guids.GetValue(SourceComponentId), copy.GetTable("Component").Rows.Single()[1]);
                    Assert.NotEqual(SourceComponentId, copy.GetTable("Component").Rows.Single()[1]);
                }
                // The source package stays as it was.
                Assert.Equal(SourceProductCode, MsiPackage.Load(Path.Combine(_folder, "App.msi")).GetTable("Property").FindRow("Property", "ProductCode")[1]);
            }
            finally
            {
                // Removes the prepared copy's directory even when an assertion fails.
                pars.DestDirectoryInfo.Delete(true);
            }
        }

        // A copy updated from the same package keeps the codes it was installed with, so the
        // installer sees the same product.
        [Fact]
        public void UpdatingInstanceFromSamePackageKeepsItsCodes()
        {
            // Prepares instance Office_3 and joins its product code, upgrade code, package code
            // and component id into one string. The directory is deleted, so the second call
            // starts from the same files while the registry entry from the first call stays.
            string Prepare()
            {
                var pars = new Parameters(_folder) { InstanceName = "Office_3" };
                new Installations(pars).PrepareToRun();
                var copy = MsiPackage.Load(pars.DestMsiFile);
                pars.DestDirectoryInfo.Delete(true);
                var property = copy.GetTable("Property");
                return property.FindRow("Property", "ProductCode")[1] + property.FindRow("Property", "UpgradeCode")[1]
                    + copy.Summary[9] + copy.GetTable("Component").Rows.Single()[1];
            }

            // Equal strings mean the second preparation reused all four codes the first one
            // recorded.
            Assert.Equal(Prepare(), Prepare());
        }

        // Listing the copies forgets those whose product is no longer installed.
        [Fact]
        public void InstanceListDropsCopiesNoLongerInstalled()
        {
            // A random product key: "live" points at it, "gone" at a key that is never created.
            string product = @"SOFTWARE\IxviVel\App." + Guid.NewGuid().ToString("N");
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                using (var installed = hklm.CreateSubKey(product))
                {
                    installed.SetValue("SetupProductName", "App (live)");
                    installed.SetValue("SetupProductVersion", "1.5");
                }
                using (var instances = Instance.OpenInstancesRegistryKey(_upgradeCode))
                {
                    using (var live = instances.CreateSubKey("live"))
                    {
                        live.SetValue("ProductName", "App (live)");
                        live.SetValue("ProductRegistry", product);
                    }
                    using (var gone = instances.CreateSubKey("gone"))
                    {
                        gone.SetValue("ProductName", "App (gone)");
                        gone.SetValue("ProductRegistry", product + ".gone");
                    }
                }
                try
                {
                    var list = new Instances(_upgradeCode, "x64");

                    // Only "live" is listed, with its version read from SetupProductVersion under
                    // its product key. Listing also deletes "gone" from the instances key.
                    Assert.Equal("live", list.Single().Name);
                    Assert.Equal("1.5", list.Single().ProductVersion);
                    using (var instances = Instance.OpenInstancesRegistryKey(_upgradeCode))
                        Assert.Equal(new[] { "live" }, instances.GetSubKeyNames());
                }
                finally
                {
                    hklm.DeleteSubKeyTree(product, false);
                }
            }
        }

        // The program itself, copied beside the package with a configuration file: it must not wait
        // for the dialog, but register the instance and hand the prepared copy to msiexec.
        [Fact]
        public void ConfigurationFileSkipsDialog()
        {
            // The program, its dependency and msiexec.exe are copied from the test output folder
            // beside the package.
            string bin = Path.GetDirectoryName(typeof(Parameters).Assembly.Location);
            foreach (var file in new[] { "SetupInstanceForm.exe", "WindowsInstaller.exe", "msiexec.exe" })
                File.Copy(Path.Combine(bin, file), Path.Combine(_folder, file));
            // The configuration supplies the instance name and the msiexec options.
            File.WriteAllText(Path.Combine(_folder, "SetupInstanceForm.conf"),
                "<Configuration InstanceName=\"Srv1\" ProductName=\"\" MsiExecParameters=\"/qn\" />");

            // Started from another folder, as the README does: msiexec is found on PATH.
            var start = new ProcessStartInfo("mono", "\"" + Path.Combine(_folder, "SetupInstanceForm.exe") + "\"")
            {
                WorkingDirectory = Path.GetTempPath(),
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // The copied msiexec.exe comes first on PATH, so it is the one the program launches;
            // its printed "would install" line is what the asserts read.
            start.EnvironmentVariables["PATH"] = _folder + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH");
            string output;
            using (var process = Process.Start(start))
            {
                // Output is read to the end before waiting, so the child cannot stall on a full
                // pipe. A process still running after 60 s is killed and the test fails.
                output = process.StandardOutput.ReadToEndAsync().Result;
                bool exited = process.WaitForExit(60000);
                if (!exited)
                    process.Kill();
                Assert.True(exited, "the program waited, so the dialog was shown");
                Assert.Equal(0, process.ExitCode);
            }

            // The copy's product name "App (Srv1)" and the /qn option must both reach msiexec.
            Assert.Contains("would install", output);
            Assert.Contains("(App (Srv1))", output);
            Assert.Contains("/qn", output);
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var entry = hklm.OpenSubKey(@"SOFTWARE\IxviVel\Instanсes\" + _upgradeCode + @"\Srv1"))
            {
                Assert.NotNull(entry);
                Assert.Equal("App (Srv1)", entry.GetValue("ProductName"));
            }
        }
    }
}
