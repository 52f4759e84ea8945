/*
 * Fallback for result types no other action handles: every Get throws NotSupportedException naming
 * T.
 */
namespace SelroLia.DOCs.Database.ReadExtensions
{
    using System;

    internal sealed class ErrorQueryReadAction<T> : QueryReadAction<T>
    {
        public sealed override T Get(Query query, bool inSeparateSession)
        {
            throw new NotSupportedException(typeof(T).FullName);
        }
    }
}
