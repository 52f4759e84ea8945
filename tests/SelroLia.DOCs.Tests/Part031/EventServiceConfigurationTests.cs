/*
 * Checks that the event service's settings come back unchanged through a save and a later load.
 * Each setting is given a value other than its default, so a field that fails to round-trip shows
 * up in the assertions.
 */
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.EventServiceConfig;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part031
{
    public class EventServiceConfigurationTests
    {
        // Server setup saves the event service's settings; the event service loads them at start.
        [Fact]
        public void SavedSettingsLoadBack()
        {
            // The scope's temporary folder doubles as the working folder path, so the saved path
            // is a real folder and one the assertion can compare exactly.
            using (var scope = new SettingsFileScope("EventService.config", PathHelper.AppDataFolderType.AllUsers))
            {
                var saved = new EventServiceConfiguration
                {
                    ServerPort = 21500,
                    DelayMinutes = 5,
                    TaskThreadCount = 3,
                    UseTransactions = false,
                    StartMode = ServiceStartMode.Manual,
                    SystemWorkingFolderPath = scope.TempFolder,
                };
                // The account type sits in the nested AuthorizationSettings object, so this checks
                // that nested settings are saved as well as top-level ones.
                saved.AuthorizationSettings.AccountType = ServiceAccount.NetworkService;
                saved.Save();

                // A separate, fresh instance, so every asserted value can only have reached it
                // through the saved settings and Load, not from the object that saved them.
                var loaded = new EventServiceConfiguration();
                loaded.Load();
                Assert.Equal(21500, loaded.ServerPort);
                Assert.Equal(5, loaded.DelayMinutes);
                Assert.Equal(3, loaded.TaskThreadCount);
                Assert.False(loaded.UseTransactions);
                Assert.Equal(ServiceStartMode.Manual, loaded.StartMode);
                Assert.Equal(scope.TempFolder, loaded.SystemWorkingFolderPath);
                Assert.Equal(ServiceAccount.NetworkService, loaded.AuthorizationSettings.AccountType);
            }
        }
    }
}
