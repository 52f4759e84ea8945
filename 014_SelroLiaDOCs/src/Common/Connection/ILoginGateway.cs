/*
 * Internal login entry points, each given the IConnectCallback to work through: connecting,
 * setting connection parameters for an optional active configuration, and running an update with
 * server, user, transport and owner window.
 */
using System;

namespace SelroLia.DOCs.Common.Connection
{
    internal interface ILoginGateway
    {
        Boolean ConnectInternal(IConnectCallback connectCallback, Boolean reregister, Guid? activeConfiguration);
        Boolean SetConnectionParameters(IConnectCallback connectCallback, Guid? activeConfiguration);
        Boolean RunUpdate(IConnectCallback connectCallback, String message, String errorDetails, Version updateVersion, 
            Boolean updateRequestRequired, String serverName, String userName, String password, CommunicationMode communication, Object ownerWindow);
    }
}
