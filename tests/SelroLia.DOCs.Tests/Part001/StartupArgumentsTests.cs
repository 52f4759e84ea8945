using System.Collections.Generic;
using ConsoleCommons;
using ConsoleCommons.Helpers;
using SelroLia.DOCs.Tests.Helpers;
using Xunit;

namespace SelroLia.DOCs.Tests.Part001
{
    // The console tools' command line (001): "<settings file> switch..." and the exit codes of its
    // mistakes, through a tool that uses them (the diagnostics program).
    public class StartupArgumentsTests
    {
        [Theory]
        // Switches are known names, any case, bare or after "/" or "\"; a path starting with "/"
        // is the settings file.
        [InlineData(new[] { "settings.xml", "/GO", "info", "\\silent" }, "settings.xml", new[] { "/GO", "info", "\\silent" })]
        [InlineData(new[] { "/tmp/settings.xml", "go" }, "/tmp/settings.xml", new[] { "go" })]
        // The first other argument is the settings file; further unknown words are left out.
        [InlineData(new[] { "go", "settings.xml", "bogus" }, "settings.xml", new[] { "go" })]
        [InlineData(new[] { "new" }, null, new[] { "new" })]
        public void TheSettingsFileAndTheKnownSwitchesAreTakenFromTheArguments(string[] args, string settingsFile, string[] switches)
        {
            var parsed = new List<string>();

            var file = StartupArgumentsParser.Parse(args, Consts.AllowedSwitches, ref parsed);

            Assert.Equal(settingsFile, file);
            Assert.Equal(switches, parsed);
        }

        [Theory]
        // A settings file that does not exist: -10.
        [InlineData("missing.xml", "go", 246, "missing.xml")]
        // No known switch (an unknown word only): the usage, then -12.
        [InlineData("settings.xml", "bogus", 244, "GO")]
        // "/?": the usage, and the program ends with 0.
        [InlineData("settings.xml", "/?", 0, "GO")]
        public void AToolEndsWithTheExitCodeOfTheMistake(string settingsFile, string @switch, int exitCode, string shown)
        {
            using (var tool = new ConsoleTool(ConsoleTool.Diagnostics))
            {
                var path = System.IO.Path.Combine(tool.Folder, settingsFile);
                if (settingsFile != "missing.xml")
                    System.IO.File.WriteAllText(path, "<DatabaseDiagnosticsSessionSettings />");

                var (code, output) = tool.Run(path, @switch);

                Assert.True(code == exitCode, output);
                Assert.Contains(shown, output);
            }
        }
    }
}
