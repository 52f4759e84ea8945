/*
 * Checks that the conversion service's server address, DOCs user, password and service account
 * survive a save and a fresh load.
 */
using SelroLia.DOCs.Common.Enums;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.FileConversionServiceConfig;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part036
{
    public class FileConversionServiceConfigurationTests
    {
        // Server setup saves the DOCs login of the conversion service; the service signs in with it.
        [Fact]
        public void SavedSettingsLoadBack()
        {
            using (new SettingsFileScope("FileConversionService.config", PathHelper.AppDataFolderType.CommonApplicationData))
            {
                // The address is kept as one "host:port" string, as the setup writes it for the
                // service.
                var saved = new FileConversionServiceConfiguration { ServerDocs = "127.0.0.1:21321", User = "converter", Password = "pw" };
                saved.AuthorizationSettings.AccountType = ServiceAccount.LocalService;
                saved.Save();

                // A new instance that only calls Load, so the values compared below must have been
                // read back from the saved settings.
                var loaded = new FileConversionServiceConfiguration();
                loaded.Load();
                Assert.Equal("127.0.0.1:21321", loaded.ServerDocs);
                Assert.Equal("converter", loaded.User);
                Assert.Equal("pw", loaded.Password);
                Assert.Equal(ServiceAccount.LocalService, loaded.AuthorizationSettings.AccountType);
            }
        }
    }
}
