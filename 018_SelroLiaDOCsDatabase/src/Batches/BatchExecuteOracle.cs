/*
 * Runs batch queries against Oracle one statement at a time, going into each query's dependent
 * queries right after it, and returns the summed row count. Because a parent always runs before
 * its dependents, the dependents can copy the parent's Key.Id directly.
 */
using System.Collections.Generic;
using System.Data;

namespace SelroLia.DOCs.Database.Batches
{
    sealed class BatchExecuteOracle
    {
        internal static int ExecuteOracle(IReadOnlyCollection<BatchQuery> queries)
        {
            if (queries.Count == 0)
                return 0;

            var result = default(int);
            foreach (var batchQuery in queries)
            {
                if (batchQuery is IdentityDependentBatchQuery identityDependentQuery)
                {
                    foreach (var item in identityDependentQuery.ParentIdentityQueries)
                    {
                        identityDependentQuery.SetFieldValue(item.Key, item.Value.Key.Id);
                    }
                }

                // The scalar result is taken as the new identity; only a positive value is stored
                // and counts as one affected row.
                if (batchQuery.ReturnIdentity || batchQuery.ContainsIdentityDependentQueries)
                {
                    int id = batchQuery.Query.ExecuteInt();
                    if (id > 0)
                    {
                        if (batchQuery.Key == null)
                            batchQuery.Key = new Data.PrimaryKey();

                        batchQuery.Key.Id = id;
                        result++;
                    }
                }
                else if (batchQuery.AllowReadResultValues)
                {
                    // The rows-affected count is read from the reader before its rows are copied
                    // into the query's result values.
                    using var reader = batchQuery.Query.ExecuteReader();
                    result += reader.RecordsAffected;
                    batchQuery.FillResultValues(reader);
                }
                else
                {
                    int resultOfQuery = batchQuery.Query.ExecuteNonQuery(
                        isolationLevel: IsolationLevel.Unspecified);
                    // SetZeroAffectedRows keeps this statement's count out of the total.
                    if (!batchQuery.SetZeroAffectedRows)
                        result += resultOfQuery;
                }

                if (batchQuery.DependentQueries != null)
                    result += ExecuteOracle(batchQuery.DependentQueries);
            }

            return result;
        }
    }
}
