/*
 * Internal callbacks that a login gateway works through to connect and disconnect, describe and
 * list servers, fetch configurations and change the password. ConnectAsync takes every connection
 * choice in one call, from credentials and an optional configuration to proxy, transport,
 * serializer, compression and a cancellation token. GetServers fills a caller-supplied IServerList
 * rather than returning one, and GetConfigurationsAsync takes the password as an MD5HashString.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.Common.Encryption;

namespace SelroLia.DOCs.Common.Connection
{
    internal interface IConnectCallback
    {
        Task<ConnectionResultInternal> ConnectAsync(String userName, String password, String server, Guid? configuration, Boolean passwordEncrypted, IWebProxy proxy, 
            CommunicationMode communication, DataSerializerAlgorithm dataSerializer, CompressionAlgorithm compression, CancellationToken token);
        
        ServerDescription GetServerDescription(String server);
        void GetServers(IServerList servers);

        Task<IEnumerable<IConfiguration>> GetConfigurationsAsync(String server, String login, MD5HashString password, CancellationToken token);
        String GetServerAddress(String server);
        Boolean ChangePassword(String oldPassword, String newPassword);
        Task DisconnectAsync();
        Task SuccesfullyConnect(ILoginProgress loginView, CancellationToken cancellationToken);
    }
}
