/*
 * Base for read actions that turn a query's reader into a collection. Get optionally opens a
 * separate session on the query's database, executes the reader and hands it to the subclass's
 * Fill. It then disposes the reader before the session, whether Fill succeeds or throws.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System.Data.Common;

    internal abstract class CollectionQueryReadAction<T> : QueryReadAction<T>
    {
        public abstract T Fill(DbDataReader reader);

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

                return Fill(reader);
            }
            finally
            {
                reader?.Dispose();
                databaseSession?.Dispose();
            }
        }
    }
}
