/*
 * Answers client auto-update requests. It checks the caller's login, reads a JSON manifest from
 * the configured package folder, and picks the package whose application id and platform prefix
 * match the request. It returns that package's size, install account and server-side path, and,
 * unless only the location was asked for, an open read stream positioned at the requested offset.
 * Every failure after the login check returns a null message rather than a fault. Diagnostic
 * messages are written only when the AutoUpdateLogging setting is on.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Helpers.Configuration;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Services;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.RPC.Exceptions;
using SelroLia.DOCs.RPC.Server;
using SelroLia.DOCs.RPC.Services;
using SelroLia.DOCs.Server.Sessions;

namespace SelroLia.DOCs.Server.Services
{
    internal sealed class AutoUpdateServerImpl : AutoUpdateServer
    {
        internal static readonly global::NLog.Logger NLog = SelroLia.DOCs.NLog.Extensions.NLogHelper.Log;

        /// <summary>
        /// Caches the AutoUpdateLogging setting; it stays null until the property is first read.
        /// </summary>
        private bool? _autoUpdateLogging = null;

        private bool AutoUpdateLogging
        {
            get
            {
                if (_autoUpdateLogging.HasValue)
                {
                    return _autoUpdateLogging.Value;
                }

                var configManagerHelper = new ConfigurationManagerHelper(null);

                // A missing application configuration is treated as logging switched off.
                _autoUpdateLogging = configManagerHelper.AppConfig != null && configManagerHelper.GetBoolSetting("AutoUpdateLogging", false);

                return _autoUpdateLogging.Value;
            }
        }

        /// <inheritdoc />
        public override ServiceDetailException OnError(Exception e, string methodName)
        {
            return Fault.Build(methodName, e);
        }

        /// <inheritdoc />
        public override void LogError(Exception exception)
        {
            Fault.LogError(exception);
        }

        public override ValueTask<Message<UpdateDownloadResult>> DownloadUpdate(UpdateDownloadRequest request, ServerCallContext context)
        {
            const string DefaultAppId = "client";
            const string DefaultPlatform = "win";

            using (var session = new DatabaseClientMethodSession(context))
            using (new DatabaseSession(session.Database))
            {
                WriteToLog($"Download update request received. AppId: {request.AppId}, Platform: {request.Platform}, LocationOnly: {request.LocationOnly}, Skip: {request.Skip}");

                // An unknown or rejected login raises a WrongLogin fault; the disposable user info
                // stays alive for the rest of the request.
                using (SessionManager.GetUserInfo(request.Parameters, session.Database, context) ?? throw Fault.Build(FaultType.WrongLogin, (Exception)null))
                {
                    if (!ApplicationServerService.Config.AutoUpdate.Enabled)
                    {
                        return new ValueTask<Message<UpdateDownloadResult>>(null as Message<UpdateDownloadResult>);
                    }

                    var autoUpdatePath = ApplicationServerService.Config.AutoUpdate.PackagePath;
                    var autoUpdateConfigPath = Path.Combine(autoUpdatePath, ProductConfiguration.GetUpdateClientConfigurationFileName());
                    WriteToLog($"AutoUpdateConfigFile FilePath: {autoUpdateConfigPath}");

                    var autoUpdateConfigFile = new FileInfo(autoUpdateConfigPath);
                    if (!autoUpdateConfigFile.Exists)
                    {
                        WriteToLog("AutoUpdateConfigFile not found");
                        return new ValueTask<Message<UpdateDownloadResult>>(null as Message<UpdateDownloadResult>);
                    }

                    // Прочитаем файл, в котором содержится информация об обновлении
                    var updateFolderConfig = JsonDataSerializer.DeserializeFromFile<ServerConfig.VersionUpdateInfo>(autoUpdateConfigPath);

                    if (updateFolderConfig == null)
                    {
                        WriteToLog("Can't deserialize AutoUpdateConfigFile");

                        return new ValueTask<Message<UpdateDownloadResult>>(null as Message<UpdateDownloadResult>);
                    }

                    WriteToLog("VersionUpdateInfo.Version: " + updateFolderConfig.Version);

                    foreach (var p in updateFolderConfig.Packages)
                    {
                        WriteToLog("VersionUpdateInfo.Package AppId:" + p.AppId + ", Platform:" + p.Platform + ", Path:" + p.Path);
                    }

                    // If either field is missing, both are replaced, so a request naming only one
                    // of them still receives the default client package.
                    if (request.AppId == null || request.Platform == null)
                    {
                        request.AppId = DefaultAppId;
                        request.Platform = DefaultPlatform;
                    }

                    // The application ids must match without regard to case, and only the first
                    // three characters of each platform are compared. For example, a request for
                    // "Windows" matches a package declared as "win64".
                    var packageInfo = updateFolderConfig?.Packages.FirstOrDefault(
                        pac => string.Compare(pac.AppId, request.AppId, true) == 0 &&
                               string.Compare(pac.Platform.Substring(0, 3), request.Platform.Substring(0, 3), true) == 0);

                    if (packageInfo == null)
                    {
                        return new ValueTask<Message<UpdateDownloadResult>>(null as Message<UpdateDownloadResult>);
                    }

                    string packageFilePath = Path.Combine(autoUpdatePath, packageInfo.Path);
                    FileStream fileStream = null;

                    var fileInfo = new FileInfo(packageFilePath);

                    if (fileInfo == null)
                    {
                        return new ValueTask<Message<UpdateDownloadResult>>(null as Message<UpdateDownloadResult>);
                    }

                    if (!fileInfo.Exists)
                    {
                        WriteToLog("Package (filepath: " + packageFilePath + ") not found");
                        return new ValueTask<Message<UpdateDownloadResult>>(null as Message<UpdateDownloadResult>);
                    }

                    // Length is always the whole file size, even when Skip is set.
                    var result = new UpdateDownloadResult
                    {
                        Length = (int)fileInfo.Length,
                        UserName = ApplicationServerService.Config.AutoUpdate.InstallAccountUser,
                        Password = ApplicationServerService.Config.AutoUpdate.InstallAccountPassword,
                        Location = packageFilePath
                    };

                    // The password is logged only as "***" or as empty, never in clear text.
                    var userPassword = string.IsNullOrEmpty(result.Password) ? "" : "***";
                    WriteToLog($"UpdateDownloadResult. Location: {result.Location}, Length: {result.Length}, UserName: {result.UserName}, Password: {userPassword}");

                    // With LocationOnly the stream stays null, and the client receives only the
                    // path and metadata.
                    if (!request.LocationOnly)
                    {
                        try
                        {
                            fileStream = fileInfo.OpenRead();

                            // A positive Skip resumes a partial download. For a 1000-byte file and
                            // Skip 400, the stream begins at byte 400 while Length still reports
                            // 1000.
                            if (request.Skip > 0)
                            {
                                fileStream.Seek(request.Skip, SeekOrigin.Begin);
                            }
                        }
                        catch (Exception)
                        {
                            WriteToLog("Can't open package (filepath: " + packageFilePath + ")");
                            return new ValueTask<Message<UpdateDownloadResult>>(null as Message<UpdateDownloadResult>);
                        }
                    }

                    // The open stream is not disposed here; it is handed to the message with the
                    // result.
                    return new ValueTask<Message<UpdateDownloadResult>>(Message.Create(result, fileStream));
                }
            }
        }

        /// <summary>
        /// Each diagnostic message is dropped unless the cached AutoUpdateLogging flag is true.
        /// </summary>
        private void WriteToLog(string message)
        {
            if (AutoUpdateLogging)
            {
                NLog.Info(message);
            }
        }
    }
}
