/*
 * Serves the client auto-update package over WCF. The caller is first resolved from its connection
 * parameters against the database. After that the configured package decides the reply: null when
 * auto update is off or the file is missing. Otherwise the reply holds the file length, install
 * account and path, plus either a stream over the file or an empty stream when only the location
 * is wanted.
 */
using System;
using System.Linq;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;

using NLog;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.ServerConfig;

namespace SelroLia.DOCs.Server
{
    /// <summary>
    /// PerCall with Multiple concurrency: each request gets its own instance, so no request state
    /// is shared through instance fields.
    /// </summary>
    [ServiceBehavior(
        Namespace = "http://SelroLiaDOCsServer",
        InstanceContextMode = InstanceContextMode.PerCall,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class AutoUpdateService : IAutoUpdateService
    {
        #region Члены IAutoUpdateService

        public UpdateDownloadResultMessage DownloadUpdate(UpdateDownloadRequestMessage request)
        {
            try
            {
                // View id 0 is passed because the caller has not been resolved yet when the
                // session opens.
                using (DatabaseClientMethodSession session = new DatabaseClientMethodSession(
                    0,
                    "DownloadUpdate",
                    request.Parameters))
                using (new DatabaseSession(session.Database))
                {
                    ClientSessionData sessionData = SessionManager.GetUserInfo(request.Parameters, session.Database);

                    // Login is checked before the enabled flag, so an unknown caller gets
                    // WrongLogin even when auto update is switched off.
                    if (sessionData == null)
                    {
                        throw Fault.Build(FaultType.WrongLogin);
                    }
                    if (!ApplicationServerService.Config.AutoUpdate.Enabled)
                    {
                        return null;
                    }

                    FileInfo file = new FileInfo(ApplicationServerService.Config.AutoUpdate.PackagePath);

                    if (!file.Exists)
                    {
                        return null;
                    }

                    UpdateDownloadResultMessage message = new UpdateDownloadResultMessage();
                    message.Length = (int)file.Length;
                    message.UserName = ApplicationServerService.Config.AutoUpdate.InstallAccountUser;
                    message.Password = ApplicationServerService.Config.AutoUpdate.InstallAccountPassword;
                    message.Location = ApplicationServerService.Config.AutoUpdate.PackagePath;

                    if (!request.LocationOnly)
                    {
                        message.Package = file.OpenRead();

                        // Length is always the full file size, even when Skip moves the stream.
                        // For a 10000-byte package and Skip 4000, reading starts at byte 4000
                        // while Length stays 10000.
                        if (request.Skip > 0)
                        {
                            message.Package.Seek(request.Skip, SeekOrigin.Begin);
                        }
                    }
                    else
                    {
                        // In location-only mode the path and credentials are still filled in; only
                        // the package body is empty.
                        message.Package = new MemoryStream(0);
                    }
                    return message;
                }
            }
            catch (System.ServiceModel.FaultException faultException)
            {
                Fault.LogError(faultException);
                throw;
            }
            catch (Exception exception)
            {
                throw Fault.Build(nameof(DownloadUpdate), exception);
            }
        }
        #endregion
    }
}
