using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using SelroLia.DOCs.Common;
using ServerSetup.Console.Args;
using ServerSetup.Console.Helpers;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace ServerSetup.Console
{
    /// <summary>
    /// Process set-up and command-line parsing of the setup console.
    /// </summary>
    public static class Startup
    {
        /// <summary>
        /// Product culture for this thread and the framework check; false (exit code -2) when the
        /// installed .NET Framework is older than the product needs.
        /// </summary>
        public static bool Configure()
        {
            ProductConfiguration.SetCurrentThreadCulture();

            if (!FrameworkInfoManager.CheckFrameworkVersion())
            {
                OutputHelper.WriteError(Strings.Messages.FrameworkNotInstalledWarning);
                Environment.ExitCode = -2;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses the arguments into switches (keys ignore case). Known switches are kept under
        /// their CommandLineArgument.Value, any other "/name[:value]" under its name as given; the
        /// one argument that is not a switch is the settings file. On success error holds the
        /// settings source: the RegistryKey value when that switch is given, else the settings file
        /// (null with DefaultRegistryKey alone). needRestore is set by the Restore switch. Fails,
        /// with the message and the usage printed, for no arguments, a second settings file, a
        /// switch without its value, or no settings source at all.
        /// </summary>
        public static bool TryParseArguments(string[] args, ref Dictionary<string, string> switches, out string error, out bool needRestore)
        {
            switches = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            error = null;
            needRestore = false;

            string settingsFile = null;

            foreach (var arg in args ?? Array.Empty<string>())
            {
                if (string.IsNullOrWhiteSpace(arg))
                {
                    continue;
                }

                var separator = arg.IndexOfAny(new[] { ':', '=' });
                var name = separator < 0 ? arg : arg.Substring(0, separator);
                var value = separator < 0 ? null : arg.Substring(separator + 1).Trim();
                var known = CommandLineArgument.Find(name);
                // An absolute Unix path ("/tmp/setup.xml") is the settings file, not a switch.
                var isSwitch = known != null ||
                    (arg.StartsWith("/", StringComparison.Ordinal) && name.IndexOfAny(new[] { '/', '\\', '.' }, 1) < 0);

                if (!isSwitch)
                {
                    // Not a switch: the settings file, whole ("C:\setup.xml" keeps its drive colon).
                    if (settingsFile != null)
                    {
                        return Fail($"Файл настроек задан дважды: '{settingsFile}', '{arg}'", out error);
                    }

                    settingsFile = arg;
                    continue;
                }

                if (known == null)
                {
                    switches[name] = value;
                    continue;
                }

                if (known.HasValue && string.IsNullOrEmpty(value))
                {
                    return Fail($"Не задано значение ключа /{known.Value}", out error);
                }

                switches[known.Value] = value;
            }

            if (switches.Count == 0 && settingsFile == null)
            {
                return Fail("Не заданы аргументы", out error);
            }

            needRestore = switches.ContainsKey(CommandLineArgument.RestoreKey.Value);

            if (switches.ContainsKey(CommandLineArgument.RegistryKey.Value))
            {
                error = switches[CommandLineArgument.RegistryKey.Value];
                return true;
            }

            if (settingsFile == null && !needRestore && !switches.ContainsKey(CommandLineArgument.DefaultRegistryKey.Value))
            {
                return Fail("Не задан файл настроек", out error);
            }

            error = settingsFile;
            return true;
        }

        /// <summary>
        /// The usage of the setup console.
        /// </summary>
        public static void WriteArgumentsInfo()
        {
            var exe = Path.GetFileName(Assembly.GetEntryAssembly()?.Location ?? "ServerSetupConsole.exe");

            OutputHelper.Write(string.Empty);
            OutputHelper.Write("Аргументы командной строки:", ConsoleColor.White);
            OutputHelper.Write($"  {exe} [\"файл настроек\"] [/ключ[:значение] ...]", ConsoleColor.Gray);

            foreach (var argument in CommandLineArgument.All)
            {
                OutputHelper.Write($"  /{argument.Value.PadRight(26)}{argument.Description}", ConsoleColor.Cyan);
            }

            OutputHelper.Write(string.Empty);
        }

        private static bool Fail(string message, out string error)
        {
            error = message;
            OutputHelper.WriteError(message);
            WriteArgumentsInfo();
            return false;
        }
    }
}
