/*
 * Executes batch queries one at a time on PostgreSQL, running each query's dependent queries
 * through a recursive call right after it, and returns the summed count. A parent has already run
 * when its dependents start, so identity-dependent queries copy the parent's key id directly and
 * need no SQL variables. Identities still missing after an insert are read back with lastval().
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database.Batches
{
    internal static class BatchExecutePostgreSql
    {
        internal static int ExecutePostgreSql(IReadOnlyCollection<BatchQuery> queries)
        {
            if (queries.Count == 0)
                return 0;

            // The first query's Database serves the lastval() lookups for the whole collection.
            DatabaseGateway database = queries.First().Database;
            var result = default(int);
            foreach (var batchQuery in queries)
            {
                if (batchQuery is IdentityDependentBatchQuery identityDependentQuery)
                {
                    foreach (var item in identityDependentQuery.ParentIdentityQueries)
                        identityDependentQuery.SetFieldValue(item.Key, item.Value.Key.Id);
                }

                if (batchQuery.ReturnIdentity || batchQuery.ContainsIdentityDependentQueries)
                {
                    // The return value is ignored (a query that returns no data, an insert whose
                    // identity only its dependents take, is executed as such). lastval() is asked
                    // for only if the query left Key empty or below 1.
                    if (batchQuery.Query.ReturnRecordset)
                        batchQuery.Query.ExecuteInt();
                    else
                        batchQuery.Query.ExecuteNonQuery(isolationLevel: System.Data.IsolationLevel.Unspecified);
                    // result grows by one for each lastval() lookup, whether or not it found an id
                    // above 0. For example, two such inserts add 2.
                    if (batchQuery.Key == null || batchQuery.Key.Id < 1)
                    {
                        int id = ValuesHelper.GetInt32Value(database.ExecuteScalar("SELECT lastval();", timeout: -1), 0);
                        if (id > 0)
                        {
                            if (batchQuery.Key == null)
                                batchQuery.Key = new Data.PrimaryKey();

                            batchQuery.Key.Id = id;
                            result++;
                        }
                        else
                            result++;
                    }
                }
                else if (batchQuery.AllowReadResultValues)
                {
                    // The reader is disposed at the end of this branch, after FillResultValues has
                    // read it.
                    using var reader = batchQuery.Query.ExecuteReader();
                    result += reader.RecordsAffected;
                    batchQuery.FillResultValues(reader);
                }
                else
                {
                    int resultTemp = batchQuery.Query.ExecuteNonQuery(isolationLevel: System.Data.IsolationLevel.Unspecified);
                    // With SetZeroAffectedRows the statement still runs, but its count is left out
                    // of the total.
                    if (!batchQuery.SetZeroAffectedRows)
                        result += resultTemp;
                }

                // Dependents run after their parent, so the parent's Key.Id is already set when
                // they copy it.
                if (batchQuery.DependentQueries != null)
                    result += ExecutePostgreSql(batchQuery.DependentQueries);
            }

            return result;
        }
    }
}
