/*
 * Groups the given record ids by their class id. It runs one select within a database session that
 * reads the class and id of each actual-version row for the gateway's client view, ordered by
 * class. The rows are then bucketed into one IGrouping per class. Ids with no matching
 * actual-version row are absent from the result.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.DatabaseObjects.Gateways.Readers;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.Database.Terms;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Reference.ReadWrite
{
    internal static class RecordClassReader
    {
        public static IReadOnlyCollection<IGrouping<int, int>> GetRecordsClassesIds(ReferenceGateway gateway, IReadOnlyCollection<int> recordsIds)
        {
            var group = gateway.Group;
            var db = gateway.Database;
            using (new DatabaseSession(db))
            {
                var selectQuery = SelectQueryBuilder.Create(group, gateway.Alias(group), db)
                    .AddField(group, SystemFields.ClassId)
                    .AddField(group, SystemFields.Id)
                    .WithOneOfTerm(group, SystemFields.Id, recordsIds).WithActualVersionTerms(group, gateway.ClientViewId).AddOrder(group, SystemFields.ClassId);

                Dictionary<int, GroupByClass> result = new Dictionary<int, GroupByClass>();
                using (var reader = selectQuery.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Ordinals 0 and 1 follow the AddField order, so ClassId comes before Id.
                        int classId = reader.GetInt32(0);
                        int objId = reader.GetInt32(1);

                        // A group is created the first time a class id is seen. Rows (3,10),
                        // (3,11) and (5,12) give group 3 with 10 and 11, and group 5 with 12.
                        result.GetOrAdd(classId, () => new GroupByClass(classId)).Add(objId);
                    }

                    // The dictionary's value collection is returned, and it stays usable after the
                    // reader and session are disposed.
                    return result.Values;
                }
            }
        }

        /// <summary>
        /// Adds the actual-version terms for the client view to the where clause, under the alias
        /// the query assigned to the group.
        /// </summary>
        private static SelectQueryBuilder WithActualVersionTerms(this SelectQueryBuilder selectQuery, ParameterGroup group, int clientView)
        {
            ReferenceTermsBuilder.AddActualVersionTerms(selectQuery.Alias(group), selectQuery.Where, clientView);
            return selectQuery;
        }

        /// <summary>
        /// Minimal IGrouping implementation whose items keep the order in which Add received them,
        /// here the reader's row order.
        /// </summary>
        private class GroupByClass : IGrouping<int, int>
        {
            private readonly List<int> _objects;

            public GroupByClass(int classId)
            {
                Key = classId;
                _objects = new List<int>();
            }

            public int Key { get; }

            public void Add(int objectId)
            {
                _objects.Add(objectId);
            }

            public IEnumerator<int> GetEnumerator()
            {
                return _objects.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }
    }
}
