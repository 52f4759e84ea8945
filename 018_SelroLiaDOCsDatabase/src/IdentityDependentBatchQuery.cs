/*
 * Wraps a query that implements `IIdentityDependentQuery` inside a batch. It records which of the
 * query's fields take identity values produced by parent batch queries, and passes a resolved
 * identity into the query through `SetFieldValue`.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.Database
{
    public class IdentityDependentBatchQuery : BatchQuery
    {
        internal IdentityDependentBatchQuery(Batch owner, Query query) : base(owner, query)
        {
            // Any other kind of query is rejected with `ArgumentException`.
            if (!(query is IIdentityDependentQuery))
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Holds (dependent field, parent query) pairs in the order they were added; duplicates are
        /// not filtered.
        /// </summary>
        private readonly List<KeyValuePair<string, BatchQuery>> _identityQueries =
            new List<KeyValuePair<string, BatchQuery>>(2);

        public IEnumerable<KeyValuePair<string, BatchQuery>> ParentIdentityQueries => _identityQueries;

        public void AddParentIdentityQuery(String dependentField, BatchQuery parent)
        {
            _identityQueries.Add(new KeyValuePair<string, BatchQuery>(dependentField, parent));
        }

        public void AddParentIdentityQuery<TEnum>(TEnum dependentField, BatchQuery parent)
            where TEnum : Enum
        {
            // The enum field is turned into its name through `Query.Field` before it is stored.
            _identityQueries.Add(new KeyValuePair<string, BatchQuery>(Query.Field(dependentField), parent));
        }

        internal void SetFieldValue(string fieldName, Object id)
        {
            ((IIdentityDependentQuery) Query).SetFieldValue(fieldName, id);
        }
    }
}
