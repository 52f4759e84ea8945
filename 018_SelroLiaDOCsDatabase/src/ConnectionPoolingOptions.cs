/*
 * Holds process-wide connection pooling settings in static properties, which start at pooling on
 * and a minimum and maximum pool size of 100. InitFromAppConfiguration reads the three settings
 * through ConfigurationManagerHelper, for the given assembly or null, and uses the same defaults
 * for any setting it does not return. Init then stores the values and logs them. The log level is
 * Info when pooling is on and Warn when it is off. Until InitFromAppConfiguration runs, callers
 * see the defaults.
 */
using System.Diagnostics;
using System.Reflection;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.NLog.Extensions;
using SelroLia.DOCs.ServerResources.Strings;

namespace SelroLia.DOCs.Database
{
    [DebuggerDisplay("ConnectionPoolingOptions: UsePooling={UsePooling}; MinPoolSize={MinPoolSize};MaxPoolSize={MaxPoolSize}")]
    public static class ConnectionPoolingOptions
    {
        private const bool UsePoolingDefaultValue = true;
        private const int  MinPoolSizeDefaultValue = 100;
        private const int  MaxPoolSizeDefaultValue = 100;

        public static bool UsePooling { get; private set; } = UsePoolingDefaultValue;

        public static int MinPoolSize { get; private set; } = MinPoolSizeDefaultValue;

        public static int MaxPoolSize { get; private set; } = MaxPoolSizeDefaultValue;

        public static void InitFromAppConfiguration(Assembly assembly = null)
        {
            ConfigurationManagerHelper configurationManagerHelper = new ConfigurationManagerHelper(assembly);

            // The setting keys come from nameof, so renaming a property also renames the
            // configuration key it is read from.
            bool usePooling = configurationManagerHelper.GetBoolSetting(nameof(UsePooling), UsePoolingDefaultValue);
            int minPoolSize = configurationManagerHelper.GetInt32Setting(nameof(MinPoolSize), MinPoolSizeDefaultValue);
            int maxPoolSize = configurationManagerHelper.GetInt32Setting(nameof(MaxPoolSize), MaxPoolSizeDefaultValue);

            Init(usePooling, minPoolSize, maxPoolSize);
        }

        private static void Init(bool usePooling, int minPoolSize, int maxPoolSize)
        {
            // The values are stored exactly as read, with no comparison between the minimum and
            // maximum pool size.
            UsePooling = usePooling;
            MinPoolSize = minPoolSize;
            MaxPoolSize = maxPoolSize;

            var message = string.Format(Texts.ConnectionPoolingParameters, UsePooling, MinPoolSize, MaxPoolSize);

            if (UsePooling)
            {
                NLogHelper.Log.Info(message);
            }
            else
            {
                NLogHelper.Log.Warn(message);
            }
        }
    }
}
