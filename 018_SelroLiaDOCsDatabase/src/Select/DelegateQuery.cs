/*
 * A query that stands in for another query built on demand: ReturnRecordset and each dialect's
 * text call FnQuery afresh on every access. A factory that returns different queries can therefore
 * change the output between calls.
 */
using System;
using System.Text;

namespace SelroLia.DOCs.Database.Select
{
    public class DelegateQuery : Query
    {
        public Func<Query> FnQuery { get; }
        public DelegateQuery(DatabaseGateway database, Func<Query> fnQuery) : base(database)
        {
            // A null factory is rejected at construction, so later calls never meet a null
            // delegate.
            FnQuery = fnQuery ?? throw new ArgumentNullException(nameof(fnQuery));
        }
        public override bool ReturnRecordset { get { return FnQuery.Invoke().ReturnRecordset; } }

        public override void GetOracleText(StringBuilder builder)
        {
            FnQuery.Invoke().GetOracleText(builder);
        }

        public override void GetPostgreSqlText(StringBuilder builder)
        {
            FnQuery.Invoke().GetPostgreSqlText(builder);
        }

        public override void GetSqlText(StringBuilder builder)
        {
            FnQuery.Invoke().GetSqlText(builder);
        }
    }
}
