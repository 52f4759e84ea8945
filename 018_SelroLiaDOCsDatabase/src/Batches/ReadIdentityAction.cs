/*
 * Called once per row, it stores the first column as the query's integer identity and creates the
 * key if it is absent; with several rows, the last one wins.
 */
using System;
using System.Data.Common;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Database.Batches
{
    internal class ReadIdentityAction : ReadAction
    {
        public ReadIdentityAction(BatchQuery query) : base(query)
        {
        }

        public override void Read(DbDataReader reader)
        {
            if (Query.Key == null)
                Query.Key = new PrimaryKey();

            Query.Key.Id = Convert.ToInt32(reader.GetValue(0));
        }
    }
}
