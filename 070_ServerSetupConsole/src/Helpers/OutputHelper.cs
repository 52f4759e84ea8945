using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common.Helpers;

namespace ServerSetup.Console.Helpers
{
    /// <summary>
    /// Console output of the setup: one line a call, coloured by kind, through the shared console
    /// lock of ConsoleOutputHelper.
    /// </summary>
    public static class OutputHelper
    {
        private sealed class SetupConsoleOutput : ConsoleOutputHelper
        {
            public override void WriteArgumentsInfo(bool closeApp)
            {
                Startup.WriteArgumentsInfo();
            }
        }

        private static readonly ConsoleOutputHelper Output = new SetupConsoleOutput();

        public static void Write(string message, ConsoleColor color = ConsoleColor.Gray)
        {
            Output.WriteLn(message, color);
        }

        public static void WriteInfo(string message)
        {
            Output.WriteInfo(message, ConsoleColor.White);
        }

        public static void WriteWarning(string message)
        {
            Output.WriteLn(message, ConsoleColor.Yellow);
        }

        public static void WriteError(string message)
        {
            Output.WriteError(message, true, ConsoleColor.Red);
        }

        /// <summary>
        /// Where the settings come from and every switch with its value.
        /// </summary>
        public static void WriteParsedArgumentsInfo(Dictionary<string, string> switches, string settingsSource)
        {
            Output.WriteParsedArgumentsInfo(
                switches.Select(s => string.IsNullOrEmpty(s.Value) ? "/" + s.Key : $"/{s.Key}:{s.Value}").ToList(),
                settingsSource);
        }

        public static void PressAnyKey()
        {
            Output.PressAnyKey();
        }
    }
}
