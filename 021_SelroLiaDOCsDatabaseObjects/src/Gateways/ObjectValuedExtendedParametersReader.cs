/*
 * Runs the query from ObjectValuedExtParametersReadQueryBuilder inside a database session and
 * groups its rows by object id, version and client view. The result holds the set of parameter ids
 * that have values for each key.
 */
using System.Collections.Generic;
using System.Data.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    internal class ObjectValuedExtendedParametersReader
    {
        public static ObjectValuedExtendedParametersCollection Read(DatabaseGateway database, ParameterGroup parameterGroup, IEnumerable<int> objectIds, IEnumerable<int> parameterIds = null, System.Action<SelectQueryBuilder> modifySelectQueryAction = null)
        {
            var query = ObjectValuedExtParametersReadQueryBuilder.Build(database, parameterGroup, objectIds, parameterIds, modifySelectQueryAction);
            // When the builder returns no query, an empty collection is returned without touching
            // the database.
            if (query == null)
            {
                return new ObjectValuedExtendedParametersCollection();
            }

            var dictionary = new ObjectValuedExtendedParametersCollection();
            // Keeps a session open for as long as the reader is in use.
            using (new DatabaseSession(database))
            {
                using (DbDataReader reader = query.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Columns are read by position, so the query must return object id,
                        // version, client view and parameter id in that order.
                        int objectId = reader.GetInt32(0);
                        int objectVersion = reader.GetInt32(1);
                        int clientViewId = reader.GetInt32(2);
                        int paramId = reader.GetInt32(3);

                        var key = new ObjectExtendedParametersKey(objectId, objectVersion, clientViewId);
                        // The first row for a key creates its set; repeated parameter ids for the
                        // same key collapse into one entry.
                        dictionary
                            .GetOrAdd(key, () => new HashSet<int>())
                            .Add(paramId);
                    }
                }
            }

            return dictionary;
        }
    }
}
