/*
 * Reads single column values of one object, addressed by its primary key, from a reference table
 * described by a parameter group. The integer-ID overloads first load that group through a
 * ParameterGroupsGateway created without a client session. Each read then builds a top-one select
 * filtered by primary key and executes it as a scalar. The Guid, owner and access-level helpers
 * are thin wrappers that convert the raw scalar and fall back to Guid.Empty or 0.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.DatabaseObjects;
using SelroLia.DOCs.DatabaseObjects.Gateways;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public static class ReferenceObjectsHelper
    {
        public static object GetObjectFieldValue(DatabaseGateway database, int referenceID, int objectID, string fieldName, object defValue = null)
        {
            // Zero counts as "no ID", so rejected input returns the caller's default without
            // touching the database.
            if (database == null || referenceID == 0 || objectID == 0 || string.IsNullOrWhiteSpace(fieldName))
                return defValue;

            var parametersGateway = new ParameterGroupsGateway(database, (ClientSessionData)null);
            var reference = parametersGateway.GetParameterGroup(referenceID, true);
            if (reference == null)
                return defValue;

            // The default is returned only for rejected input or an unknown group; after this
            // point the query's scalar result is returned as is.
            var query = SelectQueryBuilder.Create(reference, database);
            query.Top = 1;
            query.AddField(database.Naming.GetFieldName(fieldName));
            query.Where.AddTerm(SystemFields.PrimaryKey, "=", objectID);

            return query.ExecuteScalar(false);
        }

        public static object GetObjectFieldValue(DatabaseGateway database, ParameterGroup reference, int objectID, string fieldName, object defValue = null)
        {
            // Unlike the ID overload, this one also requires the group to be of type Reference.
            if (database == null || reference == null || reference.GroupType != ParameterGroupType.Reference || objectID == 0 || string.IsNullOrWhiteSpace(fieldName))
                return defValue;

            var query = SelectQueryBuilder.Create(reference, database);
            query.Top = 1;
            query.AddField(database.Naming.GetFieldName(fieldName));
            query.Where.AddTerm(SystemFields.PrimaryKey, "=", objectID);

            return query.ExecuteScalar(false);
        }

        public static Guid GetObjectGuid(DatabaseGateway database, int referenceID, int objectID)
        {
            // Guid.Empty is both the lookup default and the conversion fallback, so any unreadable
            // result still yields Guid.Empty.
            return ValuesHelper.GetGuidValue(GetObjectFieldValue(database, referenceID, objectID, "s_Guid", Guid.Empty), Guid.Empty);
        }

        public static Guid GetObjectGuid(DatabaseGateway database, ParameterGroup reference, int objectID)
        {
            return ValuesHelper.GetGuidValue(GetObjectFieldValue(database, reference, objectID, "s_Guid", Guid.Empty), Guid.Empty);
        }

        public static int GetObjectAccessID(DatabaseGateway database, int referenceID, int objectID)
        {
            if (database == null || referenceID == 0 || objectID == 0)
                return 0;

            var parametersGateway = new ParameterGroupsGateway(database, (ClientSessionData)null);
            var reference = parametersGateway.GetParameterGroup(referenceID, true);
            // A group with access disabled reports 0 without querying the access rule column.
            if (reference == null || reference.IsAccessDisabled())
                return 0;

            var query = SelectQueryBuilder.Create(reference, database);
            query.Top = 1;
            query.AddField(SystemFields.AccessRuleID);
            query.Where.AddTerm(SystemFields.PrimaryKey, "=", objectID);

            return query.ExecuteInt(false);
        }

        public static int GetObjectOwnerId(DatabaseGateway database, int referenceId, int objectId)
        {
            if (objectId == 0)
                return 0;

            var o = GetObjectFieldValue(database, referenceId, objectId, "s_OwnerID", 0);
            // A missing object or a NULL column both map to 0 before conversion.
            if (o == null || o == DBNull.Value)
                return 0;

            return Convert.ToInt32(o);
        }

        public static int GetObjectAccessLevel(DatabaseGateway database, int referenceId, int objectId)
        {
            if (objectId == 0)
                return 0;

            var o = GetObjectFieldValue(database, referenceId, objectId, "s_AccessLevel", 0);
            // As with the owner ID, a NULL access level is read as 0 rather than passed to
            // Convert.ToInt32.
            if (o == null || o == DBNull.Value)
                return 0;

            return Convert.ToInt32(o);
        }
    }
}
