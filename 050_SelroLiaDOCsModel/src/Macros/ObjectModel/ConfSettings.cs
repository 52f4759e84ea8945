/*
 * Wraps ConfigurationSettings together with a MacroContext for macro code, in an English-labelled
 * ConfSettings and a Russian-named twin, both derived from ConfigurationSettingsAccessor. Private
 * constructors leave the static CreateInstance factories as the only way to build them, and a null
 * settings object yields null.
 */
using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
    [TypeInfo(Language.EN, "Configuration")]
    public class ConfSettings : ConfigurationSettingsAccessor
    {
        private ConfSettings(ConfigurationSettings confObject, MacroContext context)
            : base(confObject, context)
        {
        }

        /// <summary>
        /// A null confObject gives null rather than a wrapper, so callers must check the result.
        /// </summary>
        internal static ConfSettings CreateInstance(ConfigurationSettings confObject, MacroContext context)
        {
            if (confObject != null)
                return new ConfSettings(confObject, context);
            return null;
        }
    }

    /// <summary>
    /// The Key here matches the label on the English ConfSettings attribute.
    /// </summary>
    [TypeInfo(Language.RU, Key = "Configuration")]
    public class Конфигурация : ConfigurationSettingsAccessor
    {
        private Конфигурация(ConfigurationSettings confObject, MacroContext context)
            : base(confObject, context)
        {
        }

        internal static Конфигурация CreateInstance(ConfigurationSettings confObject, MacroContext context)
        {
            if (confObject != null)
                return new Конфигурация(confObject, context);
            return null;
        }
    }
}
