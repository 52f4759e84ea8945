/*
 * Keeps a counter for each combination of reference id, object id and context text in the
 * selection objects ranking table. To increase a counter, it reads the current value through the
 * shared select query, then either updates the matching row to that value plus one or inserts a
 * new row with 1. To read a counter, it runs the same select and returns 0 for any value not above
 * zero. Both public methods run their queries inside a DatabaseSession opened on the gateway's
 * Database.
 */
using System.Data;

using static SelroLia.DOCs.DatabaseObjects.Fields;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.ChangingData;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public class SelectionObjectsRankingGateway : Gateway
    {
        #region Конструкторы

        public SelectionObjectsRankingGateway(DatabaseGateway database, ClientSessionData session) : base(database, session)
        {
        }

        public SelectionObjectsRankingGateway(Gateway gateway) : base(gateway)
        {
        }

        #endregion

        public void IncreaseSelectionObjectRank(int referenceId, int objectId, string context)
        {
            using (new DatabaseSession(Database))
            {
                int rank = CreateSelectRankQuery(referenceId, objectId, context).ExecuteInt();

                FieldValuesQueryBuilder query;
                // A value above zero means a row already exists for this triple, so it is updated.
                // Any other result, including zero or a negative value, leads to an insert.
                // Example: a stored 4 becomes 5 through the update, and no stored value gives an
                // insert with 1.
                if (rank > 0)
                {
                    ++rank;

                    query = UpdateQueryBuilder.Create(SystemTables.SelectionObjectsRanking, Database);
                    query.Where.AddTerm(SelectionObjectsRanking.ReferenceID, "=", referenceId);
                    query.Where.AddTerm(SelectionObjectsRanking.ObjectID, "=", objectId);
                    // Context is escaped the same way as in the select, so the update targets the
                    // row the rank was read from.
                    query.Where.AddTerm(SelectionObjectsRanking.Context, "=", query.Escape(context));
                }
                else
                {
                    rank = 1;

                    query = InsertQueryBuilder.Create(SystemTables.SelectionObjectsRanking, Database);
                    query.SetFieldValue(SelectionObjectsRanking.ReferenceID, referenceId);
                    query.SetFieldValue(SelectionObjectsRanking.ObjectID, objectId);
                    query.SetFieldValue(SelectionObjectsRanking.Context, query.Escape(context));
                }

                // Rank is set after the branch, so both the update and the insert write the value
                // chosen above.
                query.SetFieldValue(SelectionObjectsRanking.Rank, rank);
                query.ExecuteNonQuery(isolationLevel: IsolationLevel.Unspecified);
            }
        }

        public int GetSelectionObjectRank(int referenceId, int objectId, string context)
        {
            using (new DatabaseSession(Database))
            {
                int rank = CreateSelectRankQuery(referenceId, objectId, context).ExecuteInt();
                // Zero or negative results are clamped to 0, so a missing row reads as 0.
                return rank > 0 ? rank : 0;
            }
        }

        #region SelectionObjectsRanking

        /// <summary>
        /// Builds the select without running it. The select reads the Rank field filtered on all
        /// three keys. Both public methods call this builder and execute it with ExecuteInt.
        /// </summary>
        private SelectQueryBuilder CreateSelectRankQuery(int referenceId, int objectId, string context)
        {
            SelectQueryBuilder query = SelectQueryBuilder.Create(SystemTables.SelectionObjectsRanking, Database);
            query.AddField(SelectionObjectsRanking.Rank);
            query.Where.AddTerm(SelectionObjectsRanking.ReferenceID, "=", referenceId);
            query.Where.AddTerm(SelectionObjectsRanking.ObjectID, "=", objectId);
            query.Where.AddTerm(Fields.SelectionObjectsRanking.Context, "=", query.Escape(context));
            return query;
        }

        #endregion SelectionObjectsRanking
    }
}
