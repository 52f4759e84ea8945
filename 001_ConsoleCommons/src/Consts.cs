/*
 * Central constants for the console tools: the bare names of the recognised command-line switches,
 * the application title and a number format for console output.
 */
using System.Collections.Generic;

namespace ConsoleCommons
{
    public static class Consts
    {
        static Consts()
        {
            AppName = "DOCs Console Application";
        }

        /// <summary>
        /// Возможные переключатели
        /// </summary>
        public static List<string> AllowedSwitches { get; } = new()
        {
            Switches.New, Switches.Go, Switches.Info, Switches.Silent, Switches.Help, Switches.IntegrationTest
        };

        public static string AppName { get; set; }

        /// <summary>
        /// A .NET custom numeric format with group separators. For example, 1234567 formats as
        /// "1,234,567" under a culture whose group separator is a comma.
        /// </summary>
        public static string ConsoleOutputSeparatorFormat = "#,#";

        public static class Switches
        {
            public const string New = "new";
            public const string Go = "go";
            public const string Info = "info";
            public const string Silent = "silent";
            public const string Help = "?";
            public const string IntegrationTest = "integrationTest";
        }
    }
}
