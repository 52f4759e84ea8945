/*
 * Checks Startup.TryParseArguments, which fills a switches dictionary made by the caller and
 * returns the settings source and whether a restore was asked for. Switches may start with /, \ or
 * nothing and may differ in case. A Restore switch keeps its whole value and needs no settings
 * file, and a RegistryKey value becomes the source. Parsing fails with no source, with Restore and
 * no value, or with two settings files.
 */
using System.Collections.Generic;
using ServerSetup.Console;
using ServerSetup.Console.Args;
using Xunit;

namespace SelroLia.DOCs.Tests.Part070
{
    // The setup console's command line as ServerSetupApplication.Run reads it.
    public class StartupTests
    {
        /// <summary>
        /// Passes a new empty dictionary by ref so each call starts with no switches.
        /// </summary>
        static bool Parse(string[] args, out Dictionary<string, string> switches, out string source, out bool restore)
        {
            switches = new Dictionary<string, string>();
            return Startup.TryParseArguments(args, ref switches, out source, out restore);
        }

        [Fact]
        public void SettingsFileAndSwitchesInAnyFormAndCase()
        {
            // The first argument that is not a known switch is taken as the settings file, even
            // though /tmp/setup.xml starts with a slash.
            Assert.True(Parse(new[] { "/tmp/setup.xml", "whatif", @"\PressKey", "/ServerSetupConf:/opt/ServerSetup.conf", "/IgnoreNomenclatureErrors" },
                out var switches, out var source, out var restore));

            Assert.Equal("/tmp/setup.xml", source);
            Assert.False(restore);
            Assert.True(switches.ContainsKey(CommandLineArgument.WhatIf.Value));
            Assert.True(switches.ContainsKey(CommandLineArgument.PressKey.Value));
            // Only the first colon splits name from value, so the slashes of the path stay in the
            // value.
            Assert.Equal("/opt/ServerSetup.conf", switches[CommandLineArgument.ServerSetupConfFileKey.Value]);
            // A switch that has no CommandLineArgument constant is still recorded under its own
            // name.
            Assert.True(switches.ContainsKey("IgnoreNomenclatureErrors"));
        }

        [Fact]
        public void RestoreKeepsItsPairsWholeAndNeedsNoSettingsFile()
        {
            Assert.True(Parse(new[] { "/Restore:Path:'/var/backups/Main_1.2_3-4_5/db.tar', Port: 5432" },
                out var switches, out _, out var restore));

            Assert.True(restore);
            // Everything after Restore: stays one value, with its quotes, commas, colons and
            // spaces.
            Assert.Equal("Path:'/var/backups/Main_1.2_3-4_5/db.tar', Port: 5432", switches[CommandLineArgument.RestoreKey.Value]);
        }

        [Fact]
        public void RegistryKeyValueBecomesTheSettingsSource()
        {
            Assert.True(Parse(new[] { "/RegistryKey:SOFTWARE\\IxviVel\\Setup" }, out _, out var source, out _));

            Assert.Equal("SOFTWARE\\IxviVel\\Setup", source);
        }

        [Theory]
        [InlineData("")]
        [InlineData("/WhatIf")]
        [InlineData("/Restore")]
        [InlineData("a.xml b.xml")]
        public void WithoutASettingsSourceOrAValueParsingFails(string args)
        {
            // Splitting on spaces with RemoveEmptyEntries turns the empty case into no arguments
            // at all.
            Assert.False(Parse(args.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries), out _, out _, out _));
        }
    }
}
