/*
 * Runs the setup console with settings it cannot use and checks the exit code and the settings
 * error text, with no actions started. Each instance has its own temp folder for the settings
 * file, deleted with its contents after the test.
 */
using System;
using System.IO;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;
using Texts = SelroLia.DOCs.ServerResources.Strings.Texts;

namespace SelroLia.DOCs.Tests.Part070
{
    // The setup console stops before any setup work when its settings cannot be used.
    public class SettingsErrorTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "docs-setup-" + Guid.NewGuid().ToString("N"));

        public SettingsErrorTests() => Directory.CreateDirectory(_folder);

        public void Dispose() => Directory.Delete(_folder, true);

        // The low byte of an exit code, all of it that reaches the parent on Unix.
        static int LowByte(int exitCode) => exitCode & 0xFF;

        /// <summary>
        /// In the null case no file is written, so the path does not exist; the other case gives
        /// the port attribute a value that is not a number.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("<SetupConfiguration><Database port=\"x\" /></SetupConfiguration>")]
        public void AMissingOrMalformedSettingsFileStopsWithExitCodeMinus11(string content)
        {
            var path = Path.Combine(_folder, "setup.xml");
            if (content != null)
                File.WriteAllText(path, content);

            var (exitCode, output) = SetupConsole.Run(path);

            // Compares low bytes: -11 & 0xFF is 245, the value a Unix parent sees for exit code
            // -11.
            Assert.Equal(LowByte(-11), LowByte(exitCode));
            Assert.Contains(string.Format(Texts.ErrorInSettings, path), output);
            Assert.DoesNotContain(Texts.ActionsRunning, output);
        }

        [Fact]
        public void RegistrySettingsAreRefusedOffWindowsWithExitCodeMinus251()
        {
            // The sample settings are usable, so only the registry switch causes the refusal; -251
            // & 0xFF is 5.
            var (exitCode, output) = SetupConsole.Run(SetupConsole.SamplePath, "/DefaultRegistryKey");

            Assert.Equal(LowByte(-251), LowByte(exitCode));
            Assert.Contains(Texts.SystemNotSupportingRegistry, output);
        }
    }
}
