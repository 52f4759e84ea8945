using System;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.DatabaseObjects.Cache;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;

namespace SelroLia.DOCs.DatabaseObjects.LogSync.Readers
{
    /// <summary>
    /// Resolves the unique ids written in a change log to the objects of the local database:
    /// references, classes, signature types and object ids.
    /// </summary>
    internal static class DatabaseObjectsReader
    {
        /// <summary>
        /// Throws InvalidOperationException when the reference is not in the local database, so a
        /// log record of an unknown reference is not applied.
        /// </summary>
        public static ParameterGroup GetParameterGroup(Guid parameterGroupGuid, DatabaseGateway database)
        {
            var group = new ParameterGroupsGateway(database, (ClientSessionData)null).GetParameterGroup(parameterGroupGuid, false);
            return group ?? throw new InvalidOperationException($"Не найден справочник с Guid='{parameterGroupGuid}'");
        }

        public static ParameterGroup GetParameterGroup(int parameterGroupId, DatabaseGateway database)
        {
            var group = new ParameterGroupsGateway(database, (ClientSessionData)null).GetParameterGroup(parameterGroupId, false);
            return group ?? throw new InvalidOperationException($"Не найден справочник с Id={parameterGroupId}");
        }

        /// <summary>
        /// Throws InvalidOperationException when the class is not in the local database.
        /// </summary>
        public static int GetClassId(Guid classGuid)
        {
            var classObject = ClassesCache.GetOrAdd(classGuid);
            return classObject?.Key.Id ?? throw new InvalidOperationException($"Не найден класс с Guid='{classGuid}'");
        }

        /// <summary>
        /// Throws InvalidOperationException when the signature type is not in the local database.
        /// </summary>
        public static SignatureType GetSignatureType(Guid signatureTypeGuid, DatabaseGateway database)
        {
            var signatureType = new SignatureTypeGateway(database, null).GetSignatureType(signatureTypeGuid);
            return signatureType ?? throw new InvalidOperationException($"Не найден тип подписи с Guid='{signatureTypeGuid}'");
        }

        /// <summary>
        /// The id of the object's actual version; when no version is actual (the object is
        /// deleted or checked out), the id of a version with this unique id. Zero when the object
        /// is not in the local database.
        /// </summary>
        public static int GetObjectIdActualOrLast(int parameterGroupId, Guid objectGuid, DatabaseGateway database)
            => GetObjectIdActualOrLast(GetParameterGroup(parameterGroupId, database), objectGuid, database);

        public static int GetObjectIdActualOrLast(Guid parameterGroupGuid, Guid objectGuid, DatabaseGateway database)
            => GetObjectIdActualOrLast(GetParameterGroup(parameterGroupGuid, database), objectGuid, database);

        public static int GetObjectPk(int parameterGroupId, int objectId, int objectVersion, DatabaseGateway database)
            => RecordsIdReader.GetObjectPk(database, GetParameterGroup(parameterGroupId, database), false, objectId, objectVersion);

        private static int GetObjectIdActualOrLast(ParameterGroup group, Guid objectGuid, DatabaseGateway database)
        {
            var objectId = RecordsIdReader.GetObjectIdActualByGuid(database, group, false, objectGuid);
            return objectId > 0
                ? objectId
                : RecordsIdReader.GetObjectIdByGuid(database, group, false, objectGuid);
        }
    }
}
