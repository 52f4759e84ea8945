/*
 * Looks up a user by integer id, returning either its Guid via the Users parameter group or its
 * Guid and full name from the Users table as a LogUser. Each call opens and disposes its own
 * default gateway, and ids below 1 return without querying.
 */
using System;
using LogSyncReader = SelroLia.DOCs.DatabaseObjects.LogSync.Readers.DatabaseObjectsReader;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects;

namespace SelroLia.DOCs.DatabaseObjects.Logging.Readers
{
    internal static class UsersReader
    {
        public static Guid GetUserGuid(Int32 userId)
        {
            if (userId < 1)
                return Guid.Empty;

            using (DatabaseGateway gateway = DatabaseGateway.CreateDefaultGateway(false))
            {
                ParameterGroup parameterGroup = LogSyncReader.GetParameterGroup(SystemParameterGroups.Users, gateway);
                return RecordsIdReader.GetObjectGuidById(gateway, parameterGroup, false, userId);
            }
        }

        public static LogUser GetUserInfo(Int32 userId)
        {
            if (userId < 1)
                return null;

            using (DatabaseGateway gateway = DatabaseGateway.CreateDefaultGateway(true))
            {
                // Fields are added in order, so ObjectGuid is column 0 and FullName column 1,
                // matching the ordinals read below.
                var query = SelectQueryBuilder.Create(gateway.Naming.GetTableName("Users"), gateway)
                    .First()
                    .AddField(SystemFields.ObjectGuid)
                    .AddField(Fields.Users.FullName)
                    .WithTerm(SystemFields.Id, "=", userId)
                    .ExecuteReader();

                using (var reader = query)
                {
                    if (reader.Read())
                        return new LogUser(reader.GetGuid(0), reader.GetString(1));
                }
            }
            // Reached when no row matches the id, so callers get null just as for an id below 1.
            return null;
        }
    }
}
