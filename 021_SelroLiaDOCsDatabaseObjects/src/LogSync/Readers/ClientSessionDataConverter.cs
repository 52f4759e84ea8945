using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Readers
{
    /// <summary>
    /// Gives the session under which a change-log record is written: the record's author when the
    /// local database knows that user, else the importing session.
    /// </summary>
    internal static class ClientSessionDataConverter
    {
        public static ClientSessionData GetSessionForWrite(ClientSessionData session, Guid userGuid, DatabaseGateway database)
        {
            if (session == null)
                throw new ArgumentNullException(nameof(session));

            if (userGuid == Guid.Empty || userGuid == session.UserGuid)
                return session;

            var users = DatabaseObjectsReader.GetParameterGroup(SystemParameterGroups.Users, database);
            var userId = RecordsIdReader.GetObjectIdByGuid(database, users, false, userGuid);
            if (userId <= 0)
                return session;

            return new ClientSessionData(session, userId, userGuid);
        }
    }
}
