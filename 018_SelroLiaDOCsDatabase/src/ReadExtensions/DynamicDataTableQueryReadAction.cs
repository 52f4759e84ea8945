/*
 * Reads every row of a query's result into a new DynamicDataTable named RESULT and returns it as
 * T. The separate session is optional. The reader, then the session, is disposed even if reading
 * fails.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;
    using Data;
    using Data.Extensions;

    internal sealed class DynamicDataTableQueryReadAction<T> : QueryReadAction<T>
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

                DynamicDataTable dynamicDataTable = new DynamicDataTable(_resultName);

                // Each rowReadAction.Read copies the row the reader currently sits on, so it runs
                // only after reader.Read has returned true.
                DataRowReadAction rowReadAction = new DataRowReadAction(dynamicDataTable, reader);

                while (reader.Read())
                {
                    rowReadAction.Read();
                }

                // The cast through object compiles for any T. QueryReadAction picks this action
                // only when T is DynamicDataTable.
                return (T)(object)dynamicDataTable;
            }
            finally
            {
                reader?.Dispose();
                databaseSession?.Dispose();
            }
        }
    }
}
