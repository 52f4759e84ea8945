using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.References
{
    public static partial class ReferenceObjectExtensions
    {
        /// <summary>
        /// Changes the object as <see cref="Modify{TObject}(TObject, Action{TObject}, ReferenceObjectSaveSet, bool, bool, bool)"/> does;
        /// without <paramref name="commitChange"/> and without a save set, the changes begun here are
        /// neither saved nor cancelled: the object stays in editing for the caller to save.
        /// </summary>
        public static void Modify<TObject>(this TObject referenceObject, Action<TObject> action, ReferenceObjectSaveSet saveSet, bool commitChange, bool cancelOnError = true, bool reload = false, bool applyChanges = false)
            where TObject : ReferenceObject
        {
            if (commitChange || saveSet != null)
            {
                referenceObject.Modify(action, saveSet, cancelOnError, reload, applyChanges);
                return;
            }

            referenceObject.ModifyImpl((TObject x) => action(x), x => { }, cancelOnError, reload, applyChanges);
        }

        /// <summary>
        /// The asynchronous form of <see cref="Modify{TObject}(TObject, Action{TObject}, ReferenceObjectSaveSet, bool, bool, bool, bool)"/>.
        /// </summary>
        public static async Task ModifyAsync<TObject>(
            this TObject referenceObject,
            Func<TObject, CancellationToken, Task> func,
            ReferenceObjectSaveSet saveSet,
            bool commitChange,
            bool cancelOnError = true,
            bool reload = false,
            bool applyChanges = false,
            CancellationToken token = default)
            where TObject : ReferenceObject
        {
            if (commitChange || saveSet != null)
            {
                await referenceObject.ModifyAsync(func, saveSet, cancelOnError, reload, applyChanges, token).ConfigureAwait(false);
                return;
            }

            await referenceObject.ModifyImplAsync(func, x => Task.CompletedTask, cancelOnError, reload, applyChanges, token).ConfigureAwait(false);
        }
    }
}
