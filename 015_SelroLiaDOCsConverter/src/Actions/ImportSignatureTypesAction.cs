/*
 * Copies signature types from a source SQL table into the destination database as one setup step.
 * Run opens its own connection from the stored source gateway's server, database and credentials,
 * and reads each row's code, name, description and row GUID into SignatureType objects. The source
 * reader and connection are disposed before the collected list goes to an import gateway built on
 * the destination session.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Import;
using SelroLia.DOCs.ServerSetup.Actions;

namespace SelroLia.DOCs.Converter.Actions
{
    class ImportSignatureTypesAction : SetupAction
    {
        protected DatabaseGateway _sourceDatabase;
        protected String _caption;
        protected ImportContext _context;
        /// <summary>
        /// Only stores the arguments; the source gateway is used later just for its connection
        /// details, not as an open connection.
        /// </summary>
        public ImportSignatureTypesAction( DatabaseGateway sourceDatabase, String caption, ImportContext context)
        {
            this._sourceDatabase = sourceDatabase;
            this._context = context;
            this._caption = caption;
        }
        public override string ToString()
        {
            // The caption fills the placeholder of the resource format string, so each instance
            // describes itself by its caption.
            return String.Format(Converter.Properties.Resources.ImportObjectsMessage, this._caption);
        }
        protected override void Run(DatabaseSession DestinationDatabaseSession)
        {
            // The destination gateway pairs the destination database with the inherited
            // DefaultSession.
            var importSignatureTypesGateway = new ImportGateway(new SignatureGateway(DestinationDatabaseSession.Database, this.DefaultSession));
            var signatureTypes = new List<SignatureType>();
            using (var db = DatabaseGateway.CreateSqlGateway(this._sourceDatabase.ServerName, this._sourceDatabase.DatabaseName, this._sourceDatabase.UserName, this._sourceDatabase.Password, 1433, 600))
            {
                using (var session = new DatabaseSession(db))
                {
                    var cmd = @"Select Code,Name,Description,Rowguid From SignaturesList";
                    using (var reader = session.Database.ExecuteReader(cmd, -1, ""))
                    {
                        while (reader.Read())
                        {
                            // Rows without a Code are skipped because the integer key is the
                            // identity of the imported type; a null Name or Description is
                            // carried over as null.
                            if (!reader.IsDBNull(0))
                            {
                                var signatureType = new SignatureType();
                                signatureType.Key.Id = reader.GetInt32(0);
                                // Rowguid is read without a null check, so a row with a Code but a
                                // null Rowguid throws here and ends the run.
                                signatureType.Key.Guid = reader.GetGuid(3);
                                signatureType.Name = reader.IsDBNull(1) ? null : reader.GetString(1);
                                signatureType.Description = reader.IsDBNull(2) ? null : reader.GetString(2);
                                signatureTypes.Add(signatureType);
                            }
                        }
                    }
                }
            }
            // The whole list goes to the import in one call, so rows read earlier in the loop stay
            // in memory until it finishes.
            Common.Extensions.TaskSyncCall.Execute(importSignatureTypesGateway.ImportSignatureTypes(signatureTypes, this._context));
        }
    }
}
