/*
 * Declares the server operations a login flow calls back into: listing servers, describing a
 * server, listing its configurations, connecting, changing the password, disconnecting and
 * finishing a successful connection. GetConfigurations takes the password as an MD5HashString.
 * Connect takes it as a plain string with a flag telling whether it is already encrypted, plus an
 * optional configuration key, proxy and the chosen compression and serializer.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common;

namespace SelroLia.PdmFramework.Login
{
    internal interface IConnectCallback
    {
        LoginGateway.ConnectionResultInternal Connect(string userName, string password, string server, Guid? configuration, bool passwordEncrypted, IWebProxy proxy, CompressionAlgorithm compression, DataSerializerAlgorithm dataSerializer);
        ServerDescription GetServerDescription(string server);
        void GetServers(IServerList servers);
        IEnumerable<IConfiguration> GetConfigurations(string server, string login, MD5HashString password);
        string GetServerAddress(string server);
        bool ChangePassword(string oldPassword, string newPassword);
        void Disconnect();
        Task SuccesfullyConnect(ILoginProgress loginView, CancellationToken cancellationToken);
    }
}
