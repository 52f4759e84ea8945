/*
 * Read-only snapshot of the user and host of an open session as the log sees it. It is built
 * either from the four values directly or by copying them from a ClientSessionData.
 */
using System;
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    /// <summary>
    /// Класс, описывающий информацию об открытой сессии в журнале
    /// </summary>
    [DebuggerDisplay("UserId: {UserId}; UserGuid: {UserGuid}; UserFullName:{UserFullName}; HostId: {HostId}")]
    public sealed class LogSession
    {
        public LogSession(int userId, Guid userGuid, string userFullName, int hostId)
        {
            UserId = userId;
            UserGuid = userGuid;
            UserFullName = userFullName;
            HostId = hostId;
        }

        /// <summary>
        /// Delegates to the four-value constructor, so both paths set the same fields.
        /// </summary>
        public LogSession(ClientSessionData clientSession) : this(clientSession.UserId, clientSession.UserGuid, clientSession.UserFullName, clientSession.HostId)
        {
        }

        public int UserId { get; }

        public Guid UserGuid { get; }

        public string UserFullName { get; }

        public int HostId { get; }
    }
}
