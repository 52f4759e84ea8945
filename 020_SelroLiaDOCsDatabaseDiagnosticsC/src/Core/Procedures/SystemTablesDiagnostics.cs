using System;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseObjects;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
    /// <summary>
    /// A type of diagnostics that a service runs in a specific database server 
    /// to check important for the whole PDM system database tables 
    /// in the PDM system database.
    /// </summary>
    internal abstract class SystemTablesDiagnostics : DatabaseDiagnostics
    {
        #region Constructors

        protected internal SystemTablesDiagnostics() :
            base(DatabaseDiagnosticsTypes.SystemTablesDiagnostics)
        {
        }

        #endregion
        #region Methods

        internal static SystemTablesDiagnostics Create(DatabaseServerType serverType)
        {
            switch (serverType)
            {
                case DatabaseServerType.SqlServer: return SqlServerSystemTablesDiagnostics.Create();
                case DatabaseServerType.Oracle: return OracleSystemTablesDiagnostics.Create();
                case DatabaseServerType.PostgreSql: return PostgreSqlSystemTablesDiagnostics.Create();
            }

            throw new PlatformNotSupportedException(string.Format(
                "method: \"{0}\"; variable: \"{1}\"; value: \"{2}\"", nameof(Create), nameof(serverType), serverType));
        }

        internal override void Run(DatabaseDiagnosticsContext context)
        {
            // Existing tables must be loaded first, since the join below reads ExistentTables.
            context.LoadExistentTables();
            // Left outer join of every SystemTables value except Count (no table) against existing
            // tables, ignoring case; each value with no match is a missing table.
            AdvancedEnumsExtensions.EnumHelper<SystemTables>.AllValues.Where(x => !x.Equals(SystemTables.Count))
                .Select(x => x.EnumToString()).GroupJoin(
                    context.ExistentTables,
                    st => st.ToLower(),
                    t => t.ToLower(),
                    (a, rt) => new { SystemTable = a, Tables = rt.DefaultIfEmpty() })
                .SelectMany(a => a.Tables, (a, r) => new { a.SystemTable, Table = r }).Where(a => a.Table == null)
                .Select(a => a.SystemTable).ForEach(x =>
                {
                    context.NoErrors = false;
                    DatabaseDiagnosticsInformingHelper.InformAboutNoSystemTable(context, x);
                });
        }

        #endregion
    }
}
