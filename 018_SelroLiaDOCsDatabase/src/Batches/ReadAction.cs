/*
 * Base for actions that consume the rows of one result set for a BatchQuery; the query is required
 * and fixed at construction.
 */
using System;
using System.Data.Common;

namespace SelroLia.DOCs.Database.Batches
{
    internal abstract class ReadAction
    {
        protected ReadAction(BatchQuery query)
        {
            Query = query ?? throw new ArgumentNullException(nameof(query));
        }

        public BatchQuery Query { get; }

        public abstract void Read(DbDataReader reader);
    }
}
