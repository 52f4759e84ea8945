using System;
using System.Collections.Generic;
using System.Linq;

namespace ServerSetup.Console.Args
{
    /// <summary>
    /// A switch of the setup console. Given as Value, "/Value" or "\Value" (any case); a switch
    /// that takes a value carries it after the first ':' or '=' ("/Restore:Path:'x.bak',Port:5432").
    /// </summary>
    public sealed class CommandLineArgument
    {
        /// <summary>Path of ServerSetup.conf, the description of what the setup installs.</summary>
        public static readonly CommandLineArgument ServerSetupConfFileKey = new CommandLineArgument("ServerSetupConf", true, "путь к файлу описания установки (ServerSetup.conf)");

        /// <summary>Settings are read from this registry key instead of a file (Windows only).</summary>
        public static readonly CommandLineArgument RegistryKey = new CommandLineArgument("RegistryKey", true, "читать настройки из указанного ключа реестра (только Windows)");

        /// <summary>Settings are read from the product's own registry key (Windows only).</summary>
        public static readonly CommandLineArgument DefaultRegistryKey = new CommandLineArgument("DefaultRegistryKey", false, "читать настройки из ключа реестра продукта (только Windows)");

        /// <summary>Only lists the actions the setup would run.</summary>
        public static readonly CommandLineArgument WhatIf = new CommandLineArgument("WhatIf", false, "только показать список действий");

        /// <summary>Waits for a key before the program ends.</summary>
        public static readonly CommandLineArgument PressKey = new CommandLineArgument("PressKey", false, "ждать нажатия клавиши перед завершением");

        /// <summary>Restores a database from a backup: comma-separated name:value pairs.</summary>
        public static readonly CommandLineArgument RestoreKey = new CommandLineArgument("Restore", true, "восстановить базу данных из резервной копии: Path:<файл>[,Platform:..,Server:..,Port:..,DatabaseName:..,User:..,Password:..]");

        /// <summary>Nomenclature errors do not stop the setup.</summary>
        public static readonly CommandLineArgument IgnoreNomenclatureErrors = new CommandLineArgument("IgnoreNomenclatureErrors", false, "не прерывать установку при ошибках номенклатуры");

        public static IReadOnlyList<CommandLineArgument> All { get; } = new[]
        {
            ServerSetupConfFileKey, RegistryKey, DefaultRegistryKey, WhatIf, PressKey, RestoreKey, IgnoreNomenclatureErrors,
        };

        private CommandLineArgument(string value, bool hasValue, string description)
        {
            Value = value;
            HasValue = hasValue;
            Description = description;
        }

        /// <summary>The switch name, also its key in the parsed switches.</summary>
        public string Value { get; }

        /// <summary>True when the switch needs a value.</summary>
        public bool HasValue { get; }

        public string Description { get; }

        /// <summary>
        /// The argument for a switch name given with or without a '/' or '\' prefix; null for any
        /// other name.
        /// </summary>
        public static CommandLineArgument Find(string name)
        {
            var bare = name.TrimStart('/', '\\');

            return All.FirstOrDefault(argument => argument.Value.Equals(bare, StringComparison.OrdinalIgnoreCase));
        }

        public override string ToString() => Value;
    }
}
