/*
 * Creates, drops, restores and copies Oracle schemas that serve as application databases. Creating
 * a schema adds a user, grants it a fixed set of privileges (more when connected as SYS), and then
 * reconnects as that user to install types and a scalar function from the query Repository.
 * Dropping ends the schema's sessions first, and restore recovery replays trigger definitions from
 * a log file before resetting sequences. Duplication and trigger rebuilding run Repository blocks,
 * helper tables and packages in a set order, committing between groups and removing the helpers
 * afterwards.
 */
using System;
using System.IO;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Log;
using SelroLia.DOCs.Database;
using DatabaseEngine = SelroLia.DOCs.Database.DatabaseEngine;
using SelroLia.DOCs.Database.Caches;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Sequences;
using SelroLia.DOCs.Database.Structure;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseToolkit.Oracle;
using SelroLia.DOCs.Queries;
using SelroLia.DOCs.Server.Common.Validators;
using SelroLia.DOCs.ServerResources.Strings;
using Repository = SelroLia.DOCs.Queries.Repository;
using ArgumentsValidator = SelroLia.DOCs.DatabaseObjects.Gateways.ArgumentsValidator;

namespace SelroLia.DOCs.DatabaseToolkit
{
    public class OracleDbToolkit
    {
        /// <summary>
        /// Starts as an empty collection, so it stays non-null when the constructor receives null
        /// or no argument; the constructor replaces it only with a non-null collection.
        /// </summary>
        protected readonly CommonLoggerCollection _executeProcessLoggers = CommonLoggerCollection.CreateEmpty();

        public OracleDbToolkit(CommonLoggerCollection executeProcessLoggers = null)
        {
            if (executeProcessLoggers is not null)
                _executeProcessLoggers = executeProcessLoggers;
        }

        #region Create Database

        /// <summary>
        /// Runs the user creation and grants in one session on the administrative gateway, then
        /// calls InitializeOracleDatabase after that session is disposed. The result is true on
        /// every path that reaches the end.
        /// </summary>
        [DatabasePlatform(DatabaseEngine.Oracle)]
        internal static Boolean CreateOracleDatabase(DatabaseGateway systemDatabase, String databaseUser, String databaseUserPassword)
        {
            DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(systemDatabase.DatabaseServer);

            // The user name is spliced straight into DDL text, because identifiers cannot be bound
            // as parameters, so it is checked before any statement is built.
            ThrowIfNotIdentifier(databaseUser, nameof(databaseUser));
            // Oracle treats a double-quoted password as case-sensitive text that may hold special
            // characters; only the quoted form goes into IDENTIFIED BY.
            String quotedPassword = QuotePassword(databaseUserPassword, nameof(databaseUserPassword));

            using (DatabaseSession session = new DatabaseSession(systemDatabase))
            {
                // The setting belongs to the session, so it has to run on this same session and
                // before CREATE USER; it is applied only when the server version is 21c or later.
                if (systemDatabase.ServerVersion >= DatabaseVersions.Oracle.V21C)
                {
                    // Disables the "ora-65096: invalid common user or role name" error in Oracle Database 21c.
                    session.Database.ExecuteNonQuery("alter session set \"_ORACLE_SCRIPT\"=true", -1, String.Empty);
                }

                session.Database.ExecuteNonQuery(String.Format("CREATE USER {0} IDENTIFIED BY {1}", databaseUser, quotedPassword), -1, String.Empty);
                session.Database.ExecuteNonQuery(String.Format("GRANT CREATE SESSION TO {0}", databaseUser), -1, String.Empty);
                session.Database.ExecuteNonQuery(String.Format("GRANT CREATE TABLE TO {0}", databaseUser), -1, String.Empty);
                session.Database.ExecuteNonQuery(String.Format("GRANT UNLIMITED TABLESPACE TO {0}", databaseUser), -1, String.Empty);
                session.Database.ExecuteNonQuery(String.Format("GRANT CREATE PROCEDURE TO {0}", databaseUser), -1, String.Empty);
                session.Database.ExecuteNonQuery(String.Format("GRANT CREATE VIEW TO {0}", databaseUser), -1, String.Empty);
                session.Database.ExecuteNonQuery(String.Format("GRANT CREATE SEQUENCE TO {0}", databaseUser), -1, String.Empty);
                session.Database.ExecuteNonQuery(String.Format("GRANT CREATE TYPE TO {0}", databaseUser), -1, String.Empty);
                session.Database.ExecuteNonQuery(String.Format("GRANT CREATE TRIGGER TO {0}", databaseUser), -1, String.Empty);
                session.Database.ExecuteNonQuery(String.Format("GRANT CREATE CLUSTER TO {0}", databaseUser), -1, String.Empty);

                // Commits the user and its basic privileges and opens a new transaction before the
                // SYS-only grants run.
                session.CommitAndOpen();

                // The name comparison ignores case, so "sys" qualifies while "SYSTEM" does not.
                // Only then does the user receive DBA with admin option, the catalog and Data Pump
                // roles, the directory grant and execute rights on the three SYS packages.
                if (systemDatabase.UserName.ToUpperInvariant() == "SYS")
                {
                    session.Database.ExecuteNonQuery(String.Format("GRANT RESOURCE, CONNECT TO {0}", databaseUser), -1, String.Empty);
                    session.Database.ExecuteNonQuery(String.Format("GRANT DBA TO {0} WITH ADMIN OPTION", databaseUser), -1, String.Empty);
                    session.Database.ExecuteNonQuery(String.Format("GRANT EXECUTE_CATALOG_ROLE TO {0}", databaseUser), -1, String.Empty);
                    session.Database.ExecuteNonQuery(String.Format("GRANT READ, WRITE ON DIRECTORY DATA_PUMP_DIR TO {0}", databaseUser), -1, String.Empty);
                    session.Database.ExecuteNonQuery(String.Format("GRANT EXP_FULL_DATABASE TO {0}", databaseUser), -1, String.Empty);
                    session.Database.ExecuteNonQuery(String.Format("GRANT IMP_FULL_DATABASE TO {0}", databaseUser), -1, String.Empty);
                    session.Database.ExecuteNonQuery(String.Format("GRANT EXECUTE ON SYS.DBMS_UTILITY TO {0}", databaseUser), -1, String.Empty);
                    session.Database.ExecuteNonQuery(String.Format("GRANT EXECUTE ON SYS.DBMS_METADATA TO {0}", databaseUser), -1, String.Empty);
                    session.Database.ExecuteNonQuery(String.Format("GRANT EXECUTE ON SYS.DBMS_FLASHBACK TO {0}", databaseUser), -1, String.Empty);

                    session.CommitAndOpen();
                }
            }

            // Connects as the new user, so it receives the raw password rather than
            // quotedPassword.
            InitializeOracleDatabase(systemDatabase, databaseUser, databaseUserPassword);

            return true;
        }

        /// <summary>
        /// The name given is the Oracle user that owns the schema. Sessions are read and killed
        /// before the drop, because Oracle refuses to drop a user that is still connected. The
        /// method also returns true when no such user exists.
        /// </summary>
        [DatabasePlatform(DatabaseEngine.Oracle)]
        public static Boolean DropOracleDatabase(DatabaseGateway systemDatabase, String databaseName)
        {
            DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(systemDatabase.DatabaseServer);

            // Blank or whitespace names raise ArgumentNullException here; without this check
            // ThrowIfNotIdentifier would reject them with an ArgumentException instead.
            if (String.IsNullOrWhiteSpace(databaseName))
                throw new ArgumentNullException(nameof(databaseName));

            ThrowIfNotIdentifier(databaseName, nameof(databaseName));

            var sessions = OracleSessionReader.GetDatabaseSessions(systemDatabase, databaseName);

            OracleSessionKiller.KillSessions(systemDatabase, sessions);

            using (DatabaseSession session = new DatabaseSession(systemDatabase))
            {

                // Oracle stores unquoted names in upper case, so the lookup compares against UPPER
                // of the name, with single quotes doubled inside the literal. DROP runs only when
                // exactly one matching row is counted.
                if (new RawQuery(systemDatabase, $"SELECT COUNT(1) FROM dba_users WHERE username = UPPER('{databaseName.Replace("'", "''")}')", true).ExecuteInt() == 1)
                {
                    if (systemDatabase.ServerVersion >= DatabaseVersions.Oracle.V21C)
                    {
                        // Disables the "ora-65096: invalid common user or role name" error in Oracle Database 21c.
                        session.Database.ExecuteNonQuery("alter session set \"_ORACLE_SCRIPT\"=true", -1, String.Empty);
                    }

                    var sql = session.Database.Preprocessor.PreprocessSql("DROP USER " + databaseName + " CASCADE", null);

                    session.Database.ExecuteNonQuery(sql, 3600, String.Empty);
                }
            }

            return true;
        }

        #endregion

        #region Initialize custom database objects
        /// <summary>
        /// Opens a separate gateway and session as the schema user, with the user name also used as
        /// the database name, so every object is created in that schema. The statements run in the
        /// order of the calls, so a type has to stay after any type its definition refers to. One
        /// Commit closes the work at the end.
        /// </summary>
        [DatabasePlatform(DatabaseEngine.Oracle)]
        public static void InitializeOracleDatabase(DatabaseGateway systemDatabase, String databaseUser, String databaseUserPassword)
        {
            using (DatabaseGateway oracleDatabase = DatabaseGateway.Create(DatabaseServerType.Oracle, systemDatabase.ServerName, databaseUser, databaseUserPassword, databaseUser, systemDatabase.Port, 600))
            using (DatabaseSession session = new DatabaseSession(oracleDatabase))
            {
                CreateScalarFunction(oracleDatabase, "f_is_ObjectPresent");

                CreateType(oracleDatabase, "T_ACCESSFORCACHE");
                CreateType(oracleDatabase, "T_TABLEACCESSFORCACHE");
                CreateType(oracleDatabase, "T_ACCESSUSERKEY");
                CreateType(oracleDatabase, "T_FULLACCESSRIGHT");
                CreateType(oracleDatabase, "T_TABLEACCESSUSERKEYS");
                CreateType(oracleDatabase, "T_TABLEFULLACCESSRIGHTS");

                CreateType(oracleDatabase, "T_CLASSUNIQUEINDEX");
                CreateType(oracleDatabase, "T_CLASSUNIQUEINDEXES");

                CreateType(oracleDatabase, "T_CLASSSTAGE");
                CreateType(oracleDatabase, "T_CLASSSTAGES");

                CreateType(oracleDatabase, "T_ACCESSOBJECT");
                CreateType(oracleDatabase, "T_ACCESSOBJECTS");

                CreateType(oracleDatabase, "T_ACCESSSTAGE");
                CreateType(oracleDatabase, "T_ACCESSSTAGES");

                CreateType(oracleDatabase, "T_NUMBERS2");
                CreateType(oracleDatabase, "T_TABLENUMBERS");
                CreateType(oracleDatabase, "T_TABLENUMBERS2");

                CreateType(oracleDatabase, "T_OBJECTACCESS");
                CreateType(oracleDatabase, "T_TABLEOBJECTACCESS");

                CreateType(oracleDatabase, "T_STAGEUSER");
                CreateType(oracleDatabase, "T_TABLESTAGEUSERS");

                CreateType(oracleDatabase, "T_ACCESSOBJECTUSER");
                CreateType(oracleDatabase, "T_TABLEACCESSOBJECTUSERS");

                CreateType(oracleDatabase, "T_CLASSSCHEMESTAGE");
                CreateType(oracleDatabase, "T_TABLECLASSSCHEMESTAGES");

                CreateType(oracleDatabase, "T_CLASSINDEX");
                CreateType(oracleDatabase, "T_TABLECLASSINDEXES");

                CreateType(oracleDatabase, "T_USERNAME");
                CreateType(oracleDatabase, "T_TABLEUSERNAMES");
                CreateType(oracleDatabase, "T_OBJECTCOMPLEXPARENT");
                CreateType(oracleDatabase, "T_TABLEOBJECTCOMPLPARS");
                CreateType(oracleDatabase, "T_USERLOGIN");
                CreateType(oracleDatabase, "T_USERLOGINS");


                CreateType(oracleDatabase, "T_PARAMETERGROUPTREE");
                CreateType(oracleDatabase, "T_TABLEPARAMETERGROUPTREE");
                session.Commit();
            }
        }

        #endregion

        #region Recovery Restored Database

        /// <summary>
        /// Returns false, without connecting, only when the log file is missing; otherwise it
        /// returns true after replaying every trigger line and resetting sequences. Schema names
        /// are replaced only when both replacement arguments are non-empty; for example, passing
        /// only replaceFromSchema leaves the text unchanged.
        /// </summary>
        [DatabasePlatform(DatabaseEngine.Oracle)]
        public static Boolean RecoveryRestoredDatabase(DatabaseGateway systemDatabase, String databaseUser, String databaseUserPassword, String restoreLogFileName,
                String replaceFromSchema = null, String replaceToSchema = null)
        {
            if (!File.Exists(restoreLogFileName))
                return false;

            Boolean useChangeSchema = !String.IsNullOrEmpty(replaceFromSchema) && !String.IsNullOrEmpty(replaceToSchema);

            using (DatabaseGateway database = DatabaseGateway.Create(DatabaseServerType.Oracle, systemDatabase.ServerName, databaseUser, databaseUserPassword, databaseUser, systemDatabase.Port, 600))
            using (DatabaseSession session = database.CreateSession("TRIGGERS", true))
            {
                using (StreamReader reader = File.OpenText(restoreLogFileName))
                {
                    while (!reader.EndOfStream)
                    {
                        // Each trigger must sit on a single line of the log, because lines are
                        // read and rewritten one at a time and only lines containing "CREATE
                        // TRIGGER " are kept.
                        String sql = reader.ReadLine().Trim();

                        if (String.IsNullOrWhiteSpace(sql) || !sql.Contains("CREATE TRIGGER "))
                            continue;

                        // Switching to CREATE OR REPLACE lets a trigger that already exists be
                        // overwritten. The other replacements insert missing spaces and a BEGIN,
                        // so a line like "T1"FOR EACH ROWIF x;END IF;END; becomes "T1" FOR EACH
                        // ROW BEGIN IF x; END IF; END;.
                        String newSql = sql.Replace("CREATE TRIGGER ", "CREATE OR REPLACE TRIGGER ")
                                           .Replace("\"FOR EACH", "\" FOR EACH")
                                           .Replace("ROWIF ", "ROW BEGIN IF ")
                                           .Replace(";END IF;", "; END IF;")
                                           .Replace(";END;", "; END;");
                        // The test is greater than zero because the text always starts with
                        // CREATE, so a match can never be at zero. When a SET on an S_O column is
                        // found, everything from that SET onward is discarded and replaced by a
                        // fixed UPDATE tail keyed on the old S_OBJECTID, S_CLIENTVIEWID and
                        // S_VERSION.
                        Int32 idx = newSql.IndexOf(" SET \"S_O");

                        if (idx > 0)
                            newSql = newSql.Substring(0, idx) + " SET \"S_OBJECTID\" = :new.\"S_OBJECTID\", \"S_CLIENTVIEWID\" = :new.\"S_CLIENTVIEWID\", \"S_VERSION\" = :new.\"S_VERSION\" WHERE \"S_OBJECTID\" = :old.\"S_OBJECTID\" AND \"S_CLIENTVIEWID\" = :old.\"S_CLIENTVIEWID\" AND \"S_VERSION\" = :old.\"S_VERSION\"; END IF; END;";

                        // Runs on the text after the S_O rewrite. The fixed S_O tail holds no SET
                        // on an S_M column, so this search can match only text that came from the
                        // log. The replacement tail sets S_MASTERID from :new.S_OBJECTID and
                        // matches S_MASTERID against :old.S_OBJECTID.
                        idx = newSql.IndexOf(" SET \"S_M");

                        if (idx > 0)
                            newSql = newSql.Substring(0, idx) + " SET \"S_MASTERID\" = :new.\"S_OBJECTID\", \"S_CLIENTVIEWID\" = :new.\"S_CLIENTVIEWID\", \"S_VERSION\" = :new.\"S_VERSION\" WHERE \"S_MASTERID\" = :old.\"S_OBJECTID\" AND \"S_CLIENTVIEWID\" = :old.\"S_CLIENTVIEWID\" AND \"S_VERSION\" = :old.\"S_VERSION\"; END IF; END;";

                        if (useChangeSchema)
                        {
                            // Replaces both the given form and its upper-case form; for example,
                            // from "src" to "dst" also turns "SRC" into "DST".
                            newSql = newSql.Replace(replaceFromSchema, replaceToSchema);
                            newSql = newSql.Replace(replaceFromSchema.ToUpper(), replaceToSchema.ToUpper());
                        }

                        newSql = newSql.Replace("FOR EACH ROW  SELECT ", " FOR EACH ROW  SELECT ");

                        Int32 beforeInsertLen = "BEFORE INSERT ON ".Length;
                        Int32 beforeInsertOnIndex = newSql.IndexOf("BEFORE INSERT ON ", StringComparison.OrdinalIgnoreCase);
                        Int32 forEachRowSelectIndex = newSql.IndexOf("FOR EACH ROW  SELECT", StringComparison.OrdinalIgnoreCase);

                        // Both checks ignore case. BEGIN also counts when the earlier ROWIF
                        // replacement inserted it, so that line does not get a second BEGIN.
                        Boolean hasBegin = newSql.IndexOf("BEGIN", StringComparison.OrdinalIgnoreCase) > 0;
                        Boolean hasBeginPastOne = newSql.IndexOf("IF :new.PK IS NULL THEN", StringComparison.OrdinalIgnoreCase) > 0;

                        // Only BEFORE INSERT triggers whose body begins with a SELECT (the
                        // key-filling form) are rebuilt. The table name between "BEFORE INSERT ON
                        // " and "FOR EACH ROW  SELECT" goes through the gateway's naming rules,
                        // and BEGIN and the PK null guard are added only if the text lacks them.
                        // For example, "...BEFORE INSERT ON  X  FOR EACH ROW  SELECT..." becomes
                        // "...BEFORE INSERT ON  <name> FOR EACH ROW BEGIN IF :new.PK IS NULL THEN
                        // SELECT...".
                        if (beforeInsertOnIndex > 0 && forEachRowSelectIndex > beforeInsertOnIndex)
                        {
                            // The raw table name between the two markers is trimmed and then
                            // mapped through database.Naming. "FOR EACH ROW ".Length is 13, so for
                            // "FOR EACH ROW  SELECT x" the text kept after the new header is "
                            // SELECT x".
                            String tableName = newSql.Substring(beforeInsertOnIndex + beforeInsertLen, forEachRowSelectIndex - beforeInsertOnIndex - beforeInsertLen).Trim();
                            tableName = database.Naming.GetTableName(tableName);
                            newSql = newSql.Substring(0, beforeInsertOnIndex + beforeInsertLen) + " " + tableName + " " +
                                     "FOR EACH ROW " + (hasBegin ? "" : "BEGIN ") + (hasBeginPastOne ? "" : "IF :new.PK IS NULL THEN ") +
                                     newSql.Substring(forEachRowSelectIndex + "FOR EACH ROW ".Length);
                        }

                        // Each rewritten trigger is run as soon as its line has been processed,
                        // before the next line is read.
                        new RawQuery(database, newSql).ExecuteNonQuery();
                    }
                }

                // Runs only when the server supports both sequences and sequence reset. Every
                // sequence name read from the restored schema is reset, and the single Commit
                // follows that step.
                if (database.Features.IsSupported_Sequences && database.Features.IsSupported_SequencesReset)
                {
                    foreach (String sequenceName in SequencesInfoReader.GetAllSequenceNames(database))
                        SequencesManager.ResetSequence(database, sequenceName);
                }
                session.Commit();
            }

            return true;
        }
        #endregion

        #region Duplicate database

        /// <summary>
        /// Copies sourceDatabaseName into a new schema named newDatabaseName and requires a SYS
        /// connection. Helper tables, the DDO and DDO2 packages and a database link are created,
        /// then the duplicate and prepare blocks run. The link, packages and tables are then
        /// removed, Data Pump roles are granted to the new user, and its password is set.
        /// </summary>
        [DatabasePlatform(DatabaseEngine.Oracle)]
        public static void DuplicateDatabase(DatabaseGateway gateway, String sourceDatabaseName, String newDatabaseName, String newDatabasePassword)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(gateway, nameof(gateway));
            DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

            if (!String.Equals(gateway.UserName, "SYS", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("'SYS' user connection required");
            if (String.IsNullOrEmpty(sourceDatabaseName))
                throw new ArgumentNullException(nameof(sourceDatabaseName));
            if (String.IsNullOrEmpty(newDatabaseName))
                throw new ArgumentNullException(nameof(newDatabaseName));
            // The comparison ignores case because Oracle folds unquoted names to upper case; for
            // example, "App" and "APP" name the same user and are rejected.
            if (String.Equals(sourceDatabaseName, newDatabaseName, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"{nameof(DuplicateDatabase)}('{sourceDatabaseName}', '{newDatabaseName}')");

            ThrowIfNotIdentifier(sourceDatabaseName, nameof(sourceDatabaseName));
            ThrowIfNotIdentifier(newDatabaseName, nameof(newDatabaseName));
            // The Repository queries below receive the raw newDatabasePassword. The quoted form
            // appears only in the final ALTER USER.
            String quotedPassword = QuotePassword(newDatabasePassword, nameof(newDatabasePassword));

            ToolkitLogger.NLog.Info($"[{nameof(DuplicateDatabase)}]");
            ToolkitLogger.NLog.Info($"{Texts.ToolkitNewDatabaseName}: '{newDatabaseName}'");

            // All six statement texts are fetched before the first change is made on the server.
            String createLinkSql = Repository.GetQuery(gateway.DatabaseServer, "Setup.Programmability.Blocks.DDO_CreateDatabaseLink", SqlValidatorMode.None, gateway.ServerName, sourceDatabaseName, newDatabasePassword);
            String dropLinkSql = Repository.GetQuery(gateway.DatabaseServer, "Setup.Programmability.Blocks.DDO_DropDatabaseLink", SqlValidatorMode.None, sourceDatabaseName);
            String createTriggersSql = Repository.GetQuery(gateway.DatabaseServer, "Setup.Programmability.Blocks.DDO_BuildSchemaTriggers", SqlValidatorMode.None, sourceDatabaseName, newDatabaseName);
            String createTriggersDestSql = Repository.GetQuery(gateway.DatabaseServer, "Setup.Programmability.Blocks.DDO_BuildSchemaTriggersDest", SqlValidatorMode.None, sourceDatabaseName, newDatabaseName);
            String duplicateSql = Repository.GetQuery(gateway.DatabaseServer, "Toolkit.BackupRestoreDrop.DuplicateDatabase", SqlValidatorMode.None, sourceDatabaseName, newDatabaseName, newDatabasePassword);
            String prepareSql = Repository.GetQuery(gateway.DatabaseServer, "Toolkit.BackupRestoreDrop.PrepareDuplicatedDatabase", SqlValidatorMode.None, sourceDatabaseName, newDatabaseName, newDatabasePassword);

            // The using blocks are disposed in reverse order, so the session is disposed before
            // the FixValue scope on CommandTimeout (72000) ends.
            using (new FixValue<Int32>(gateway, nameof(gateway.CommandTimeout), 72000, true))
            using (DatabaseSession session = gateway.CreateSession())
            {
                // Gives the source user the Data Pump export and import roles before the copy
                // statements run.
                gateway.ExecuteNonQuery("GRANT DATAPUMP_EXP_FULL_DATABASE TO " + sourceDatabaseName);
                gateway.ExecuteNonQuery("GRANT DATAPUMP_IMP_FULL_DATABASE TO " + sourceDatabaseName);

                // An existing helper table is dropped first, so table creation does not meet a
                // leftover copy; the same pattern follows for the _DEST table.
                if (TableExistCache.Instance.CheckTableExists(gateway, "DDO_SCHEMATRIGGERS"))
                    new DropTableQueryBuilder("DDO_SCHEMATRIGGERS", gateway).ExecuteNonQuery();
                gateway.ExecuteNonQuery(gateway.Preprocessor.PreprocessSql(createTriggersSql, null));
                session.CommitAndOpen();

                if (TableExistCache.Instance.CheckTableExists(gateway, "DDO_SCHEMATRIGGERS_DEST"))
                    new DropTableQueryBuilder("DDO_SCHEMATRIGGERS_DEST", gateway).ExecuteNonQuery();
                gateway.ExecuteNonQuery(gateway.Preprocessor.PreprocessSql(createTriggersDestSql, null));
                session.CommitAndOpen();

                // A package specification has to exist before its body can compile, so each spec
                // runs before its body, and both are committed before the next package.
                gateway.ExecuteNonQuery(Repository.GetQuery(gateway.DatabaseServer, "Setup.Programmability.Packages.DDO", SqlValidatorMode.None));
                gateway.ExecuteNonQuery(Repository.GetQuery(gateway.DatabaseServer, "Setup.Programmability.Packages.DDO.body", SqlValidatorMode.None));
                session.CommitAndOpen();

                gateway.ExecuteNonQuery(Repository.GetQuery(gateway.DatabaseServer, "Setup.Programmability.Packages.DDO2", SqlValidatorMode.None));
                gateway.ExecuteNonQuery(Repository.GetQuery(gateway.DatabaseServer, "Setup.Programmability.Packages.DDO2.body", SqlValidatorMode.None));
                session.CommitAndOpen();

                // Only this first link drop goes through TryExecuteNonQuery, which clears any link
                // that remains from before. The drop after the copy uses plain ExecuteNonQuery.
                gateway.TryExecuteNonQuery(gateway.Preprocessor.PreprocessSql(dropLinkSql, null));
                gateway.ExecuteNonQuery(gateway.Preprocessor.PreprocessSql(createLinkSql, null));
                // The duplicate block runs before the prepare block, and both run after the link
                // exists and before its removal.
                gateway.ExecuteNonQuery(gateway.Preprocessor.PreprocessSql(duplicateSql, null));
                gateway.ExecuteNonQuery(gateway.Preprocessor.PreprocessSql(prepareSql, null));
                session.CommitAndOpen();

                // Drop Database Link
                gateway.ExecuteNonQuery(gateway.Preprocessor.PreprocessSql(dropLinkSql, null));

                // Drop packages
                gateway.ExecuteNonQuery("DROP PACKAGE DDO2");
                gateway.ExecuteNonQuery("DROP PACKAGE DDO");

                // Drop tables
                new DropTableQueryBuilder("DDO_SCHEMATRIGGERS_DEST", gateway).ExecuteNonQuery();
                new DropTableQueryBuilder("DDO_SCHEMATRIGGERS", gateway).ExecuteNonQuery();

                session.CommitAndOpen();

                // Runs only after the helpers are removed and committed, giving the copied user
                // the same Data Pump roles the source received.
                gateway.ExecuteNonQuery("GRANT DATAPUMP_EXP_FULL_DATABASE TO " + newDatabaseName);
                gateway.ExecuteNonQuery("GRANT DATAPUMP_IMP_FULL_DATABASE TO " + newDatabaseName);

                if (gateway.ServerVersion >= DatabaseVersions.Oracle.V21C)
                {
                    // Disables the "ora-65096: invalid common user or role name" error in Oracle Database 21c.
                    session.Database.ExecuteNonQuery("alter session set \"_ORACLE_SCRIPT\"=true", -1, String.Empty);
                }
                // Sets the new user's password from the quoted form, after the 21c session setting
                // has been applied when needed.
                gateway.ExecuteNonQuery("ALTER USER " + newDatabaseName + " IDENTIFIED BY " + quotedPassword);
            }
        }

        /// <summary>
        /// Uses the same checks as DuplicateDatabase, and its error message also names that method.
        /// It builds the trigger helper tables from both schema names and installs only the DDO2
        /// package. It runs the RebuildTriggers block for the new schema, then drops DDO2 and both
        /// tables. No database link is created and no password is changed.
        /// </summary>
        [DatabasePlatform(DatabaseEngine.Oracle)]
        public static void RebuildDatabaseTriggers(DatabaseGateway gateway, String sourceDatabaseName, String newDatabaseName)
        {
            ArgumentsValidator.ThrowIfDatabaseIsNull(gateway, nameof(gateway));
            DatabasePlatformValidator.ThrowIfPlatformNotSupportMethod(gateway.DatabaseServer);

            if (!String.Equals(gateway.UserName, "SYS", StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException("'SYS' user connection required");
            if (String.IsNullOrEmpty(sourceDatabaseName))
                throw new ArgumentNullException(nameof(sourceDatabaseName));
            if (String.IsNullOrEmpty(newDatabaseName))
                throw new ArgumentNullException(nameof(newDatabaseName));
            if (String.Equals(sourceDatabaseName, newDatabaseName, StringComparison.OrdinalIgnoreCase))
                throw new InvalidOperationException($"{nameof(DuplicateDatabase)}('{sourceDatabaseName}', '{newDatabaseName}')");

            ThrowIfNotIdentifier(sourceDatabaseName, nameof(sourceDatabaseName));
            ThrowIfNotIdentifier(newDatabaseName, nameof(newDatabaseName));

            ToolkitLogger.NLog.Info($"[{nameof(RebuildDatabaseTriggers)}]");
            ToolkitLogger.NLog.Info($"{Texts.ToolkitNewDatabaseName}: '{newDatabaseName}'");

            String createTriggersSql = Repository.GetQuery(gateway.DatabaseServer, "Setup.Programmability.Blocks.DDO_BuildSchemaTriggers", SqlValidatorMode.None, sourceDatabaseName, newDatabaseName);
            String createTriggersDestSql = Repository.GetQuery(gateway.DatabaseServer, "Setup.Programmability.Blocks.DDO_BuildSchemaTriggersDest", SqlValidatorMode.None, sourceDatabaseName, newDatabaseName);
            // This block receives only the new schema name, while the two trigger-table blocks
            // receive both names.
            String rebuildSql = Repository.GetQuery(gateway.DatabaseServer, "Toolkit.BackupRestoreDrop.RebuildTriggers", SqlValidatorMode.None, newDatabaseName);

            using (new FixValue<Int32>(gateway, nameof(gateway.CommandTimeout), 72000, true))
            using (DatabaseSession session = gateway.CreateSession())
            {
                if (TableExistCache.Instance.CheckTableExists(gateway, "DDO_SCHEMATRIGGERS"))
                    new DropTableQueryBuilder("DDO_SCHEMATRIGGERS", gateway).ExecuteNonQuery();
                gateway.ExecuteNonQuery(gateway.Preprocessor.PreprocessSql(createTriggersSql, null));
                session.CommitAndOpen();

                if (TableExistCache.Instance.CheckTableExists(gateway, "DDO_SCHEMATRIGGERS_DEST"))
                    new DropTableQueryBuilder("DDO_SCHEMATRIGGERS_DEST", gateway).ExecuteNonQuery();
                gateway.ExecuteNonQuery(gateway.Preprocessor.PreprocessSql(createTriggersDestSql, null));
                session.CommitAndOpen();

                gateway.ExecuteNonQuery(Repository.GetQuery(gateway.DatabaseServer, "Setup.Programmability.Packages.DDO2", SqlValidatorMode.None));
                gateway.ExecuteNonQuery(Repository.GetQuery(gateway.DatabaseServer, "Setup.Programmability.Packages.DDO2.body", SqlValidatorMode.None));
                session.CommitAndOpen();

                gateway.ExecuteNonQuery(gateway.Preprocessor.PreprocessSql(rebuildSql, null));
                session.CommitAndOpen();

                // Drop packages
                gateway.ExecuteNonQuery("DROP PACKAGE DDO2");

                // Drop tables
                new DropTableQueryBuilder("DDO_SCHEMATRIGGERS_DEST", gateway).ExecuteNonQuery();
                new DropTableQueryBuilder("DDO_SCHEMATRIGGERS", gateway).ExecuteNonQuery();

                session.CommitAndOpen();
            }
        }

        #endregion

        #region Database objects

        /// <summary>
        /// Builds the Repository key by appending the name; for example, "f_is_ObjectPresent" reads
        /// "Setup.Programmability.Functions.Scalar.f_is_ObjectPresent".
        /// </summary>
        private static void CreateScalarFunction(DatabaseGateway database, String name)
        {
            database.ExecuteNonQuery(Repository.GetQuery(database.DatabaseServer, "Setup.Programmability.Functions.Scalar." + name, SqlValidatorMode.None));
        }

        /// <summary>
        /// Builds the Repository key by appending the name; for example, "T_USERNAME" reads
        /// "Setup.Types.T_USERNAME" and runs it on the given gateway.
        /// </summary>
        private static void CreateType(DatabaseGateway database, String name)
        {
            database.ExecuteNonQuery(Repository.GetQuery(database.DatabaseServer, "Setup.Types." + name, SqlValidatorMode.None));
        }

        /// <summary>
        /// Accepts names that start with a letter and continue with letters, digits, '_', '$' or
        /// '#', which are the characters Oracle allows in unquoted identifiers; length is not
        /// checked. For example, "APP_1" passes, while "1APP", "APP-X", empty and null fail. For
        /// null, IsNullOrEmpty makes valid false, so the loop never reads the string.
        /// </summary>
        private static void ThrowIfNotIdentifier(String name, String paramName)
        {
            Boolean valid = !String.IsNullOrEmpty(name) && Char.IsLetter(name[0]);
            for (Int32 i = 1; valid && i < name.Length; i++)
            {
                Char c = name[i];
                valid = Char.IsLetterOrDigit(c) || c == '_' || c == '$' || c == '#';
            }

            if (!valid)
                throw new ArgumentException("Invalid Oracle identifier: '" + name + "'", paramName);
        }

        /// <summary>
        /// A double quote would end the quoted password early, so any password containing one is
        /// rejected, as are null and empty. For example, abc is returned as "abc".
        /// </summary>
        private static String QuotePassword(String password, String paramName)
        {
            if (String.IsNullOrEmpty(password) || password.IndexOf('"') >= 0)
                throw new ArgumentException("Invalid Oracle password", paramName);

            return "\"" + password + "\"";
        }

        #endregion
    }
}
