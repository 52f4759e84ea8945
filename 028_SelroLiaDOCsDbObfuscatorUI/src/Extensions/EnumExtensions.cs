using SelroLia.DOCs.Common;
using SelroLia.DOCs.DbObfuscatorCore.Enums;
using SelroLia.DOCs.DbObfuscatorUI.Properties;

namespace SelroLia.DOCs.DbObfuscatorUI.Extensions
{
    using Resources = SelroLia.DOCs.DbObfuscatorUI.Properties.Resources;

    public static class EnumExtensions
    {
        #region Methods
        /// <summary>
        /// Each of the five listed modes maps to its own resource string.
        /// </summary>
        public static string AsString(this ObfuscateMode obfuscateMode)
        {
            switch (obfuscateMode)
            {
                case ObfuscateMode.CloneOnly:
                    return Resources.CloneOnlyMode;

                case ObfuscateMode.References:
                    return Resources.ReferencesMode;

                case ObfuscateMode.Links:
                    return Resources.LinksMode;

                case ObfuscateMode.Default:
                    return Resources.DefaultMode;

                case ObfuscateMode.Disabled:
                    return Resources.DisabledMode;

                // A value not listed here yields an empty string instead of throwing, so a new
                // enum member shows as blank until a case is added.
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Covers SQL Server, PostgreSQL and Oracle; the same empty-string fallback applies to any
        /// other value.
        /// </summary>
        public static string AsString(this DatabaseServerType databaseServerType)
        {
            switch (databaseServerType)
            {
                case DatabaseServerType.SqlServer:
                    return Resources.SqlServer;

                case DatabaseServerType.PostgreSql:
                    return Resources.PostgreSql;

                case DatabaseServerType.Oracle:
                    return Resources.Oracle;

                default:
                    return string.Empty;
            }
        }
        #endregion
    }
}
