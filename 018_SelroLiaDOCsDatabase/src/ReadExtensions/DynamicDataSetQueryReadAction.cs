/*
 * Reads every row of a query's result into a new DynamicDataSet holding one table, with both named
 * RESULT, and returns the set as T. The separate session is optional. The reader, then the
 * session, is disposed even if reading fails.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;
    using Data;
    using Data.Extensions;

    internal sealed class DynamicDataSetQueryReadAction<T> : QueryReadAction<T>
    {
        private const string _resultName = "RESULT";

        public sealed override T Get(Query query, bool inSeparateSession)
        {
            DatabaseSession databaseSession = null;
            DbDataReader reader = null;
            try
            {
                if (inSeparateSession)
                {
                    databaseSession = new DatabaseSession(query.Database);
                }

                reader = query.ExecuteReader();

                DynamicDataSet dataSet = new DynamicDataSet(_resultName);
                
                // Each rowReadAction.Read copies the row the reader currently sits on, so it is
                // called only after reader.Read has returned true.
                DataRowReadAction rowReadAction = new DataRowReadAction(dataSet.AddTable(_resultName, 4), reader);

                while (reader.Read())
                {
                    rowReadAction.Read();
                }

                // The cast through object compiles for any T. QueryReadAction creates this action
                // only when T is DynamicDataSet.
                return (T)(object)dataSet;
            }
            finally
            {
                reader?.Dispose();
                databaseSession?.Dispose();
            }
        }
    }
}
