/*
 * Imports legacy access types. The constructor opens a SQL gateway to the source database from the
 * given connection values, and Run builds LegacyAccessTypes over that source and the destination
 * database, then merges them through ExecuteMerge.
 */
using System;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerSetup.Actions;
using SelroLia.DOCs.Converter.Legacy;
using SelroLia.DOCs.Converter;

namespace SelroLia.DOCs.Converter.Actions
{
    class ImportAccessTypes : SetupAction
    {
        ImportContext _context;
        LegacyAccessTypes _legacyAccess;
        SqlDatabaseGateway _SourceDatabase = null;

        String _SourceServerName { get; set; }
        String _SourceDbName { get; set; }
        String _SourceUserLogin { get; set; }
        String _SourceUserPassword { get; set; }
        public ImportAccessTypes
            (
                ImportContext context,
                String SourceServerName,
                String SourceDbName,
                String SourceUserLogin,
                String SourceUserPassword,
                LegacyAccessTypes legacyAccess
            )
        {
            _context = context;
            _SourceServerName = SourceServerName;
            _SourceDbName = SourceDbName;
            _SourceUserLogin = SourceUserLogin;
            _SourceUserPassword = SourceUserPassword;
            // The source gateway is created here, once per action, on port 1433, the standard SQL
            // Server port.
            _SourceDatabase = DatabaseGateway.CreateSqlGateway(_SourceServerName, _SourceDbName, SourceUserLogin, _SourceUserPassword, 1433, 600);
            _legacyAccess = legacyAccess;
        }

        protected override void Run(DatabaseSession DestinationDatabaseSession)
        {
            // Replaces any LegacyAccessTypes passed to the constructor with one bound to this
            // session's destination database.
            _legacyAccess = new LegacyAccessTypes(_SourceDatabase, DestinationDatabaseSession.Database, DefaultSession);
            _legacyAccess.ExecuteMerge();
        }

        public override String ToString()
        {
            return String.Format(Converter.Properties.Resources.AccessTypesImport);
        }
    }
}
