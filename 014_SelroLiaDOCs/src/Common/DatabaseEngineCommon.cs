/*
 * Attributes that mark a member for automatic creation or limit it to certain database engines,
 * plus extension methods that check whether such an attribute applies to a given engine.
 */
using System;

namespace SelroLia.DOCs.Common
{
    public class AutoCreation : Attribute
    {
        public readonly bool AutoCreate;

        public AutoCreation()
        {
            AutoCreate = true;
        }
        /// <summary>
        /// With no arguments, [AutoCreation] binds to the parameterless constructor; both forms
        /// leave AutoCreate true unless false is passed.
        /// </summary>
        public AutoCreation(bool autoCreate = true)
        {
            AutoCreate = autoCreate;
        }
    }

    public static class DatabaseEngineHelper
    {
        #region Экземплярные Методы

        /// <summary>
        /// A missing attribute counts as supported everywhere; otherwise the member applies when
        /// its engine flags and the given flags share at least one bit.
        /// </summary>
        public static bool Supports(this Platform attribute, DatabaseEngine engine)
        {
            if (attribute == null)
            {
                return true;
            }
            return ((attribute.DatabaseEngine & engine) != 0);
        }

        /// <summary>
        /// Maps the server type to its DatabaseEngine family flag before intersecting the flags;
        /// any server type other than the three handled here matches nothing.
        /// </summary>
        public static bool Supports(this AliasByPlatform attribute, DatabaseServerType engine)
        {
            if (attribute == null)
            {
                return true;
            }
            if (engine == DatabaseServerType.SqlServer)
            {
                return ((attribute.DatabaseEngine & DatabaseEngine.MSSQL) != 0);
            }
            if (engine == DatabaseServerType.PostgreSql)
            {
                return ((attribute.DatabaseEngine & DatabaseEngine.PostgreSql) != 0);
            }
            if (engine == DatabaseServerType.Oracle)
            {
                return ((attribute.DatabaseEngine & DatabaseEngine.Oracle) != 0);
            }

            return false;
        }
        #endregion
    }

    public class Platform : Attribute
    {
        public readonly DatabaseEngine DatabaseEngine;

        public Platform()
        {
            // With no arguments the platform covers the union of the three listed engine flags.
            DatabaseEngine = DatabaseEngine.MSSQL2008R2_Plus | DatabaseEngine.Oracle11g_Plus | DatabaseEngine.PostgreSql9_5;
        }
        public Platform(DatabaseEngine databaseEngine = DatabaseEngine.MSSQL2008R2_Plus | DatabaseEngine.Oracle11g_Plus | DatabaseEngine.PostgreSql9_5)
        {
            DatabaseEngine = databaseEngine;
        }
    }
}
