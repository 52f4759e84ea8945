/*
 * Runs a caller's operation against a newly created ReferenceObjectSaveSet, then finishes any
 * changes still open on it according to a cancellation token. Each call follows the same order:
 * create the set, run the operation, check Changing, then call EndChanges or CancelChanges, and
 * finally dispose the set. The overloads without a token pass CancellationToken.None, so they
 * commit whenever changes are open.
 */
using System;

using System.Threading.Tasks;
using System.Threading;

namespace SelroLia.DOCs.Model.References
{
    /// <summary>
    /// Предоставляет расширения для  <see cref="ReferenceObjectSaveSet"/>
    /// </summary>
    public static class ReferenceObjectSaveSetExtensions
    {
        /// <summary>
        /// Выполняет представленную операцию с созданым объектом <see cref="ReferenceObjectSaveSet"/>
        /// </summary>
        public static T RunWithSaveSet<T>(Func<ReferenceObjectSaveSet, T> operation)
        {
            // CancellationToken.None never reports cancellation, so open changes are always ended
            // here.
            return RunWithSaveSet(operation, CancellationToken.None);
        }

        /// <summary>
        /// Выполняет представленную операцию с созданым объектом <see cref="ReferenceObjectSaveSet"/>
        /// </summary>
        public static T RunWithSaveSet<T>(Func<ReferenceObjectSaveSet, T> operation, CancellationToken token)
        {
            using (ReferenceObjectSaveSet referenceObjectSaveSet = new ReferenceObjectSaveSet())
            {
                // If the operation throws, neither EndChanges nor CancelChanges runs, and the
                // using block only disposes the set.
                T result = operation(referenceObjectSaveSet);

                // Changes are finished only when Changing is still true after the operation
                // returns.
                if (referenceObjectSaveSet.Changing)
                {
                    // The token is read once, after the operation. A cancellation requested while
                    // the operation runs turns the commit into CancelChanges, but the token is
                    // never handed to the operation itself.
                    if (!token.IsCancellationRequested)
                        referenceObjectSaveSet.EndChanges();
                    else
                        referenceObjectSaveSet.CancelChanges();
                }

                // The result is returned even after CancelChanges, so callers cannot tell from it
                // which branch ran.
                return result;
            }
        }

        /// <summary>
        /// Выполняет представленную операцию с созданым объектом <see cref="ReferenceObjectSaveSet"/>
        /// </summary>
        public static void RunWithSaveSet(Action<ReferenceObjectSaveSet> operation)
        {
            RunWithSaveSet(operation, CancellationToken.None);
        }

        /// <summary>
        /// Выполняет представленную операцию с созданым объектом <see cref="ReferenceObjectSaveSet"/>
        /// </summary>
        public static void RunWithSaveSet(Action<ReferenceObjectSaveSet> operation, CancellationToken token)
        {
            using (ReferenceObjectSaveSet referenceObjectSaveSet = new ReferenceObjectSaveSet())
            {
                operation(referenceObjectSaveSet);

                if (referenceObjectSaveSet.Changing)
                {
                    if (!token.IsCancellationRequested)
                        referenceObjectSaveSet.EndChanges();
                    else
                        referenceObjectSaveSet.CancelChanges();
                }
            }
        }
        /// <summary>
        /// Выполняет представленную операцию с созданым объектом <see cref="ReferenceObjectSaveSet"/>
        /// </summary>
        public static async ValueTask RunWithSaveSetAsync(Func<ReferenceObjectSaveSet, ValueTask> operation, CancellationToken token)
        {
            using (ReferenceObjectSaveSet referenceObjectSaveSet = new ReferenceObjectSaveSet())
            {
                // With ConfigureAwait(false), the rest of the method, including disposal, may run
                // on a thread other than the caller's.
                await operation(referenceObjectSaveSet).ConfigureAwait(false);

                if (referenceObjectSaveSet.Changing)
                {
                    // Unlike the synchronous overloads, the token is also passed into the
                    // finishing call.
                    if (!token.IsCancellationRequested)
                        await referenceObjectSaveSet.EndChangesAsync(token).ConfigureAwait(false);
                    else
                        await referenceObjectSaveSet.CancelChangesAsync(token).ConfigureAwait(false);
                }
            }
        }
    }
}
