/*
 * Checks that the files recorded in the database's Files reference exist in this computer's file
 * server storage. Run first confirms the needed system tables and reference tables, stopping as
 * soon as a helper says so. It then loads the file server configuration and left-joins each file
 * record from GetQuery to a configured storage by storage name. Each record then takes one of
 * three paths: no file server (an error), a file server on this machine (the version file is
 * looked up under storage, id and version and, if absent, in the record's working folder), or
 * another machine's server (noted in gray only). Errors clear context.NoErrors, and the messages
 * Run writes itself go to both the informer and the logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Logging;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Platforms.Procedures;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Helpers;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Other;
using SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties;
using SelroLia.DOCs.DatabaseObjects;
using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.FileServerConfig;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.DatabaseDiagnosticsCommon.Core.Procedures
{
    // Properties.Resources, not the namespace SelroLia.DOCs.Resources (058), which the name finds first.
    using Resources = SelroLia.DOCs.DatabaseDiagnosticsCommon.Properties.Resources;

    internal abstract partial class ReferenceFilesDiagnostics : DatabaseDiagnostics
    {
        /// <summary>
        /// Passes the diagnostics kind to the base; instances come from the platform Create methods
        /// that Create below picks from.
        /// </summary>
        protected internal ReferenceFilesDiagnostics() : base(DatabaseDiagnosticsTypes.ReferenceFilesDiagnostics) { }

        /// <summary>
        /// Picks the platform subclass by server type; any type other than SQL Server, Oracle and
        /// PostgreSQL throws PlatformNotSupportedException naming the method, variable and value.
        /// </summary>
        internal static ReferenceFilesDiagnostics Create(DatabaseServerType serverType) => serverType switch
        {
            DatabaseServerType.SqlServer => SqlServerReferenceFilesDiagnostics.Create(),
            DatabaseServerType.Oracle => OracleReferenceFilesDiagnostics.Create(),
            DatabaseServerType.PostgreSql => PostgreSqlReferenceFilesDiagnostics.Create(),
            _ => throw new PlatformNotSupportedException($"method: \"{nameof(Create)}\"; variable: \"{nameof(serverType)}\"; value: \"{serverType}\"")
        };

        internal override void Run(DatabaseDiagnosticsContext context)
        {
            // Each table check may set breakExecution, and Run returns at the first one that does,
            // so the later checks and the query never run against a database lacking
            // ParameterGroups, Classes or FilesHistory.
            DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.ParameterGroups, out bool breakExecution);

            if (breakExecution)
                return;

            DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.Classes, out breakExecution);

            if (breakExecution)
                return;

            DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoSystemTable(context, SystemTables.FilesHistory, out breakExecution);

            if (breakExecution)
                return;

            // Both groups are looked up with false as the last argument; only the Files group is
            // tested for null below, while the FileServers group goes straight to its table check.
            ParameterGroup fileParameterGroup = DatabaseDiagnosticsHelper.GetParameterGroup(context.DatabaseInfo.Database, SystemParameterGroups.Files, false);
            ParameterGroup fileServerParameterGroup = DatabaseDiagnosticsHelper.GetParameterGroup(context.DatabaseInfo.Database, SystemParameterGroups.FileServers, false);

            // A database without the Files reference has no files to check: the check stops with
            // that reason, as for a missing table (LoadTableInfo), and the run goes on.
            if (fileParameterGroup == null)
            {
                context.DiagnosticsFailMessage = string.Format(Resources.NoTableOrReference, nameof(SystemParameterGroups.Files));
                throw new DatabaseDiagnosticsException(context.DiagnosticsFailMessage);
            }

            DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoTableOfSystemParameterGroup(context, fileParameterGroup, out breakExecution);

            if (breakExecution)
                return;

            DatabaseDiagnosticsInformingHelper.VerifyAndInformIfNoTableOfSystemParameterGroup(context, fileServerParameterGroup, out breakExecution);

            if (breakExecution)
                return;

            IInformer informer = context.Informer;
            ILogger logger = context.Logger;
            // The configuration is loaded before its Storages list is read; the list gives each
            // storage's Name for the join and its Path for the local file path.
            FileServerConfiguration configuration = new FileServerConfiguration();

            configuration.Load();

            List<Storage> storages = configuration.Storages;

            // Left join on the record's file server storage: a record whose storage matches no
            // configured storage still yields one row, with a null Storage.
            GetQuery(context, fileParameterGroup, fileServerParameterGroup).GetSelectQueryResultData(false).GroupJoin(
                storages,
                x => x.GetValue(FileServers.Storage).ToString(),
                y => y.Name,
                (x, rt) => new { x, rt = rt.DefaultIfEmpty() }
            ).SelectMany(
                a => a.rt, (a, r) => new { Record = a.x, Storage = r }
            ).ForEach(x =>
            {
                // Null and DBNull both count as absent; because GetQuery left-joins file servers,
                // a file with no matching file server row arrives here with no address.
                object serverValue = x.Record.GetValue(FileServers.ServerAddress);
                bool isFileServerPresent = serverValue != null && !(serverValue is DBNull);

                // Records fall into three cases: no server (an error), a server address containing
                // this machine's name (for example address "PC01.corp" on machine "pc01" matches,
                // ignoring case), and any other server, which is only noted.
                if (!isFileServerPresent)
                {
                    context.NoErrors = false;
                    InformAboutUndefinedFileServer(context, x.Record);
                }
                else if (((string)serverValue).Contains(Environment.MachineName.ToUpper(), StringComparison.CurrentCultureIgnoreCase))
                {
                    // The file server keeps a file's versions as storage root, then the file's id,
                    // then the version. Storage is null here when the record's storage is not one
                    // of this computer's file server storages.
                    string localPath = Path.Combine(x.Storage.Path, x.Record.GetValue(SystemFields.Id).ToString(), x.Record.GetValue(SystemFields.Version).ToString());

                    // Only a missing version file is reported; when it exists the record produces
                    // no output at all.
                    if (!File.Exists(localPath))
                    {
                        // Stays empty unless a working folder is present, and is shown only in the
                        // last message, which is written only when a working folder exists.
                        string workingFolderPath = string.Empty;
                        object remotesValue = x.Record.GetValue(ClientViews.WorkingFolder);
                        bool isRemotePresent = remotesValue != null && !(remotesValue is DBNull);
                        bool hasReferenceFiles = false;
                        string message;

                        if (isRemotePresent)
                        {
                            string remoteValue = (string)remotesValue;
                            // The file's path from the files table is joined to the working
                            // folder, e.g. folder C:\Work and path Docs\a.txt give
                            // C:\Work\Docs\a.txt.
                            workingFolderPath = Path.Combine(remoteValue, (string)x.Record.GetValue(Files.Path));
                            hasReferenceFiles = File.Exists(workingFolderPath);

                            if (hasReferenceFiles)
                            {
                                message = Resources.InfoReferenceFilesDiagnosticsNoFileOnServerGood;
                            }
                            else
                            {
                                message = Resources.ErrorReferenceFilesDiagnosticsNoFileAnywhere;
                            }
                        }
                        else
                        {
                            message = Resources.ErrorReferenceFilesDiagnosticsNoFileAnywhere;
                        }

                        // Same as !hasReferenceFiles, since that flag can only become true when a
                        // working folder is present: a copy found in the working folder keeps the
                        // run free of errors, and anything else clears NoErrors.
                        if (!isRemotePresent || (isRemotePresent && !hasReferenceFiles))
                        {
                            context.NoErrors = false;
                        }

                        // Details list the record's name, upper-cased server name, file name,
                        // folder (the aliased Path column), share flag and the expected local
                        // path. IsShared is the query's constant 0, so Convert.ToBoolean gives
                        // false and the NoText label.
                        var error = string.Format(
                            Resources.ErrorReferenceFilesDiagnosticsNoFileDetails, x.Record.GetValue(SystemFields.Name), x.Record.GetValue(SystemFields.ServerName).ToString().ToUpper(), x.Record.GetValue(Files.Name),
                            x.Record.GetValue(SystemFields.Folder), Convert.ToBoolean(x.Record.GetValue(SystemFields.IsShared)) ? Texts.YesText : Texts.NoText,
                            localPath, Environment.NewLine);

                        // The headline is gray when the working-folder copy was found and red when
                        // the file is nowhere.
                        informer.WriteLine(message, hasReferenceFiles ? Color.Gray : Color.Red);
                        logger.LogInformation(message);

                        // A yellow note follows only when a working folder exists, with a
                        // different text depending on whether the file was found there.
                        if (isRemotePresent)
                        {
                            if (hasReferenceFiles)
                            {
                                informer.WriteLine(Resources.InfoReferenceFilesDiagnosticsFileIsFetchedAndFound, Color.Yellow);
                                logger.LogInformation(Resources.InfoReferenceFilesDiagnosticsFileIsFetchedAndFound);
                            }
                            else
                            {
                                informer.WriteLine(Resources.InfoReferenceFilesDiagnosticsFileIsFetched, Color.Yellow);
                                logger.LogInformation(Resources.InfoReferenceFilesDiagnosticsFileIsFetched);
                            }
                        }

                        // The details use gray when the copy was found, otherwise the informer's
                        // default colour, which the working-folder message below reuses.
                        Color color = hasReferenceFiles ? Color.Gray : informer.DefaultColor;

                        informer.WriteLine(error, color);
                        logger.LogInformation(error);

                        // Names the working-folder path that was checked and not found; without a
                        // working folder there is no path to show.
                        if (isRemotePresent && !hasReferenceFiles)
                        {
                            message = string.Format(Resources.ErrorReferenceFilesDiagnosticsFileWorkingFolder, workingFolderPath);

                            informer.WriteLine(message, color);
                            logger.LogInformation(message);
                        }
                    }
                }
                else
                {
                    // The file sits on another computer's server and cannot be checked here: the
                    // message gives the record, its server name and address and this machine's
                    // name, in gray, and NoErrors is left unchanged.
                    var message = string.Format(
                        Resources.ErrorReferenceFilesDiagnosticsNotLocalStorageDetails, x.Record.GetValue(SystemFields.Name), x.Record.GetValue(SystemFields.ServerName).ToString().ToUpper(), x.Record.GetValue(Files.Name),
                        x.Record.GetValue(SystemFields.Folder), x.Record.GetValue(SystemFields.ServerName), x.Record.GetValue(FileServers.ServerAddress), Environment.MachineName.ToUpper(), Environment.NewLine);

                    informer.WriteLine(message, Color.Gray);
                    logger.LogInformation(message);
                }
            });
        }

        /// <summary>
        /// Reports a file with no file server: an error line, then details whose last argument is a
        /// four-space indent when a working folder exists and empty otherwise, then the possible
        /// working folder itself.
        /// </summary>
        private static void InformAboutUndefinedFileServer(DatabaseDiagnosticsContext context, IQueryResultRecord fileDataRecord)
        {
            object remotesValue = fileDataRecord.GetValue(ClientViews.WorkingFolder);
            bool isRemotePresent = remotesValue != null && !(remotesValue is DBNull);

            DatabaseDiagnosticsInformingHelper.WriteError(context, Resources.ErrorReferenceFilesDiagnosticsNoFileServer);

            DatabaseDiagnosticsInformingHelper.WriteInfo(
                context, Resources.ErrorReferenceFilesDiagnosticsNoFileServerDetails, fileDataRecord.GetValue(SystemFields.Name), fileDataRecord.GetValue(SystemFields.ServerName).ToString().ToUpper(), isRemotePresent ? "    " : string.Empty);

            if (isRemotePresent)
            {
                DatabaseDiagnosticsInformingHelper.WriteInfo(
                    context, Resources.ErrorReferenceFilesDiagnosticsFilePossibleWorkingFolder, remotesValue);
            }
        }

        /// <summary>
        /// The file records with their file server: each actual, not deleted row of the files
        /// reference's table that is no folder (its name, path and folder, its id and version)
        /// joined to the file servers reference by the record's file server, giving the server's
        /// address, name and storage (ServerAddress, ServerName, Storage). Files are not shared here
        /// (IsShared 0), and no client working folder is recorded with them (WorkingFolder NULL).
        /// </summary>
        private static Database.Select.SelectQueryBuilder GetQuery(DatabaseDiagnosticsContext context, ParameterGroup fileParameterGroup, ParameterGroup fileServerParameterGroup)
        {
            var database = context.DatabaseInfo.Database;
            var naming = database.Naming;
            string filesTable = fileParameterGroup.TableName;
            string fileServersTable = fileServerParameterGroup.TableName;

            var query = Database.Select.SelectQueryBuilder.Create(naming.GetTableName(filesTable), database);
            // Each AddField names the table it reads from; where a third argument is given it
            // becomes the column alias read back in Run, so the files' Path is also returned as
            // Folder and the server's Name as ServerName.
            query.AddField(filesTable, Files.Name.EnumToString())
                .AddField(filesTable, Files.Path.EnumToString())
                .AddField(filesTable, Files.Path.EnumToString(), SystemFields.Folder.EnumToString())
                .AddField(filesTable, SystemFields.Id.EnumToString())
                .AddField(filesTable, SystemFields.Version.EnumToString())
                .AddField(fileServersTable, FileServers.ServerAddress.EnumToString())
                .AddField(fileServersTable, FileServers.Name.EnumToString(), SystemFields.ServerName.EnumToString())
                .AddField(fileServersTable, FileServers.Storage.EnumToString())
                .AddValueField(0, SystemFields.IsShared.EnumToString(), false)
                .AddValueField(database.ValuesManager.NullValueString, ClientViews.WorkingFolder.EnumToString(), false);
            // Left outer join, so a file whose FileServerID matches no file server row still
            // appears, with null server columns that Run treats as an undefined file server.
            query.AddJoin(naming.GetTableName(fileServersTable), Database.Select.JoinType.LeftOuter).On
                .AddTermEquals(filesTable, Files.FileServerID.EnumToString(), fileServersTable, SystemFields.Id.EnumToString());
            string classesTable = SystemTables.Classes.EnumToString();
            // Inner join on the file's class: files whose ClassID has no Classes row are dropped,
            // and the class's Guid is what the filter below tests.
            query.AddJoin(naming.GetTableName(classesTable), Database.Select.JoinType.Inner).On
                .AddTermEquals(filesTable, SystemFields.ClassID.EnumToString(), classesTable, Classes.PK.EnumToString());
            // Only the actual, not deleted version of each file is checked.
            query.Where.AddTermEquals(filesTable, SystemFields.IsActualVersion, 1);
            query.Where.AddTermEquals(filesTable, SystemFields.IsDeleted, 0);
            // Drops rows whose class Guid equals _fileFolderType, passed through the query's
            // Escape for the platform.
            query.Where.AddTerm(classesTable, Classes.Guid.EnumToString(), OperationType.NotEqual, query.Escape(_fileFolderType));

            return query;
        }

        /// <summary>
        /// The class Guid that GetQuery filters out, compared against Classes.Guid.
        /// </summary>
        private static readonly Guid _fileFolderType = new Guid("5DC9C6C0-42E4-4D93-A36B-13641771C57C");
    }
}
