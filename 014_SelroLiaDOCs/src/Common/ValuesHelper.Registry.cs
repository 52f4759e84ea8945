using Microsoft.Win32;

using SelroLia.DOCs.Common.Configuration;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// Typed registry values, stored as the configuration store stores them: numbers and flags
    /// as DWORD/QWORD, enums by name, string lists as multi-strings, other values as strings.
    /// </summary>
    public static partial class ValuesHelper
    {
        /// <summary>
        /// The default when the value is missing or does not convert to T.
        /// </summary>
        public static T GetRegistryValue<T>(this RegistryKey key, string name, T defaultValue)
        {
            return ConfigurationValueConverter.FromStored(key.GetValue(name), defaultValue);
        }

        public static void SetRegistryValue<T>(this RegistryKey key, string name, T value)
        {
            object stored = ConfigurationValueConverter.ToRegistry(value, out RegistryValueKind kind);
            key.SetValue(name, stored, kind);
        }
    }
}
