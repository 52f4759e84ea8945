/*
 * Checks that ClassGroupSettings and Settings entries with no Data pass their import replace steps
 * in Clone mode, and that Data stays null afterwards.
 */
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Import;
using Xunit;

namespace SelroLia.DOCs.Tests.Part016
{
    public class SettingsImportTests
    {
        [Fact]
        public void SettingsWithoutDataAreImported()
        {
            // Data is an optional member: a settings entry of an exchange file may have none.
            var context = new ImportContext(DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", "postgres", "postgres", "postgres"), ImportMode.Clone);

            var classGroupSettings = new ClassGroupSettings();
            // The first-stage replace is expected to report true even with no Data.
            Assert.True(classGroupSettings.ReplaceImportedFirstStage(context));
            Assert.Null(classGroupSettings.Data);

            var settings = new Settings();
            settings.ReplaceImported(context);
            Assert.Null(settings.Data);
        }
    }
}
