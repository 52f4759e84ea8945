/*
 * Tests the setup's own settings and its database-name check. One test saves a configuration built
 * by SetupConfigurationFactory.Create to a temporary file and loads it back with
 * SetupConfigurationFactory.Load, then compares the server value. The other calls
 * ValidateDBName.ValidateDatabaseName on "system" in both of its modes.
 */
using System;
using System.IO;

using SelroLia.DOCs.DatabaseToolkit.Classes;
using SelroLia.DOCs.DatabaseToolkit.Setup;

using Xunit;

namespace SelroLia.DOCs.Tests.Part022
{
    /// <summary>
    /// The setup's own settings: a saved settings file read back, and the check of a new
    /// database name.
    /// </summary>
    public class SetupConfigurationTests
    {
        [Fact]
        public void Load_SettingsSavedWithoutConfigurationFilePath_KeepsTheSavedValues()
        {
            // A random temporary file name keeps runs apart, and the finally block deletes the
            // file even when an assertion fails.
            string fileName = Path.Combine(Path.GetTempPath(), "setup-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                SetupConfiguration saved = SetupConfigurationFactory.Create(fileName, "");
                saved.Database.Server = "db-host-1";
                // Only Database.Server is checked after the load. DisableEncryption is set to true
                // before the save as well.
                saved.Context.DisableEncryption = true;
                saved.Save(fileName);

                SetupConfiguration loaded = SetupConfigurationFactory.Load(fileName);

                Assert.Equal("db-host-1", loaded.Database.Server);
            }
            finally
            {
                File.Delete(fileName);
            }
        }

        [Fact]
        public void ValidateDatabaseName_ReservedNameListedTwice_GivesTheForbiddenNameMessage()
        {
            // With false, the check returns a message that names the rejected database. With true,
            // the same name makes it throw ApplicationException.
            string message = ValidateDBName.ValidateDatabaseName("system", false);

            Assert.Contains("system", message);
            Assert.Throws<ApplicationException>(() => ValidateDBName.ValidateDatabaseName("system", true));
        }
    }
}
