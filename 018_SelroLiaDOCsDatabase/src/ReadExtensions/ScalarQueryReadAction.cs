/*
 * Reads the query's single scalar value and converts it to T with TypesHelper. The session flag is
 * passed straight through to ExecuteScalar.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using Common.Helpers;

    internal sealed class ScalarQueryReadAction<T> : QueryReadAction<T>
    {
        public sealed override T Get(Query query, bool inSeparateSession)
        {
            return TypesHelper.Convert<T>(query.ExecuteScalar(inSeparateSession), true);
        }
    }
}
