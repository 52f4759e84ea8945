/*
 * Prepares the query's result value storage when the action is created, before the batch runs,
 * then hands each row to the query.
 */
using System.Data.Common;

namespace SelroLia.DOCs.Database.Batches
{
    internal class ReadResultValuesAction : ReadAction
    {
        public ReadResultValuesAction(BatchQuery query) : base(query)
        {
            query.CreateResultValues();
        }

        public override void Read(DbDataReader reader)
        {
            Query.ReadResultValues(reader);
        }
    }
}
