using NLog;

using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DbObfuscatorCore.Classes;
using SelroLia.DOCs.DbObfuscatorCore.Properties;

namespace SelroLia.DOCs.DbObfuscatorCore
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DbObfuscatorCore.Properties.Resources;

    /// <summary>
    /// Class for Oracle database obfuscation
    /// </summary>
    internal class OracleObfuscator : DatabaseObfuscator
    {
        #region Constructors

        /// <summary>
        /// Makes a new instance
        /// </summary>
        /// <param name="databaseInfo">Database info</param>
        /// <param name="settings">Settings</param>
        /// <param name="logger">Logger</param>
        /// <param name="processMessageSender">Process message sender</param>
        public OracleObfuscator(DatabaseInfo databaseInfo, DdoSettings settings,
            ILogger logger, IProcessMessageSender processMessageSender) :
            base(databaseInfo, settings, logger, processMessageSender)
        {
        }

        #endregion

        #region Overrides of DatabaseObfuscator

        /// <summary>
        /// Database duplirating
        /// </summary>
        internal override void DuplicateDatabase()
        {
            Logger.Info(Resources.DatabaseCopyCreate);
            // Oracle duplication needs the source schema name and its password in addition to the
            // target name.
            OracleDbToolkit.DuplicateDatabase(
                DatabaseInfo.Database,
                Settings.Database.DatabaseName,
                Settings.DdoDatabaseName,
                Settings.Database.DatabasePassword);
        }

        internal override void BeforeObfuscateActions()
        {
            RebuiltTriggers();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Recompiles the triggers
        /// </summary>
        public void RebuiltTriggers()
        {
            // Trigger rebuild is opt-in; with the flag off nothing is done on the copy.
            if (!Settings.RecompileOracleTriggers)
            {
                return;
            }

            Logger.Info(Resources.CheckAndRebuildTriggers);
            // Uses SourceDatabaseName, not Settings.Database.DatabaseName as DuplicateDatabase
            // does, so both must be filled for Oracle.
            OracleDbToolkit.RebuildDatabaseTriggers(DatabaseInfo.Database, Settings.SourceDatabaseName,
                Settings.DdoDatabaseName);
        }

        #endregion // Methods
    }
}
