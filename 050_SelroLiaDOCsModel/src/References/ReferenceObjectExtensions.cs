/*
 * Extension helpers for reference objects and complex hierarchy links. They cover deprecated
 * lookups of linked nomenclature objects, edit-session wrappers, getting an editable current copy,
 * cleanup of hierarchy links, reading values by path and building hyperlinks. The Modify and
 * ModifyAsync entry points choose, by object type or by save set, a private ModifyImpl variant.
 * Each variant opens an edit session only if the object is not already being changed, runs the
 * caller's code, then ends the session or hands it to a save set; on any exception it cancels or
 * ends only the session it opened and then rethrows. TryActualBeginChanges and its async twin
 * refresh an outdated object, resolve lock state and class changes, then begin changes;
 * ModifyActual chains this with TryEndChanges. Several methods come in synchronous and async pairs
 * that take the same steps, the async ones adding a cancellation token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Nomenclature;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.References
{
    public static partial class ReferenceObjectExtensions
    {
        /// <summary>
        /// Asks the nomenclature reference for an object linked to this one, without the reference
        /// and class checks that GetLinkedNomenclatureObject applies first. Returns false when the
        /// reference has no nomenclature reference or when the lookup finds nothing, because null
        /// != null is false.
        /// </summary>
        [Obsolete("Use direct link to reference if exists")]
        public static bool IsLinkedToNomenclature(this ReferenceObject referenceObject)
        {
            return referenceObject.Reference.GetNomenclatureReference()?.FindByLinkedObject(referenceObject) != null;
        }

        [Obsolete("Use direct link to reference if exists")]
        public static NomenclatureObject GetLinkedNomenclatureObject(this ReferenceObject referenceObject)
        {
            // The null-conditional chain folds a null object or a null reference into the guard
            // below: null != true holds, so the method returns null instead of throwing.
            Reference reference = referenceObject?.Reference;
            // Only a real reference outside prototype mode, whose object class declares a linked
            // nomenclature type, can yield a linked nomenclature object; anything else returns
            // null without calling the lookup.
            if (reference?.ParameterGroup.IsReference != true || reference.PrototypeMode || referenceObject.Class?.HasLinkedNomenclatureType != true)
            {
                return null;
            }

            // Null when the reference supplies no nomenclature reference or when the lookup finds
            // no match.
            return reference.GetNomenclatureReference()?.FindByLinkedObject(referenceObject);
        }

        [Obsolete("Use direct link to reference if exists")]
        public static async ValueTask<NomenclatureObject> GetLinkedNomenclatureObjectAsync(this ReferenceObject referenceObject, CancellationToken token = default)
        {
            // Same guard as the synchronous form.
            Reference reference = referenceObject?.Reference;
            if (reference?.ParameterGroup.IsReference != true || reference.PrototypeMode || referenceObject.Class?.HasLinkedNomenclatureType != true)
            {
                return null;
            }

            // The nomenclature reference is null-checked on its own because awaiting a
            // null-propagated call would throw NullReferenceException instead of returning null.
            NomenclatureReference nomenclatureReference = reference.GetNomenclatureReference();
            if (nomenclatureReference == null)
            {
                return null;
            }

            // ConfigureAwait(false) lets the continuation run without the caller's synchronization
            // context; nothing after the await needs that context.
            return await nomenclatureReference.FindByLinkedObjectAsync(referenceObject, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Batch form: filters the input by the same rules as GetLinkedNomenclatureObject and
        /// resolves the remaining objects with one FindByLinkedObjects call. Null elements and
        /// objects that fail the rules are dropped silently; only a null sequence throws.
        /// </summary>
        [Obsolete("Use direct link to reference if exists")]
        public static Dictionary<Guid, NomenclatureObject> GetLinkedNomenclatureObjects(this IEnumerable<ReferenceObject> referenceObjects)
        {
            if (referenceObjects == null)
            {
                throw new ArgumentNullException(nameof(referenceObjects));
            }

            // Pre-sizes the list to the input count when the sequence is a non-generic
            // ICollection, which lists and arrays are, and otherwise starts at 4. The capacity is
            // only a hint, since the filter may keep fewer objects.
            var list = new List<ReferenceObject>(referenceObjects is ICollection collection ? collection.Count : 4);
            foreach (ReferenceObject referenceObject in referenceObjects)
            {
                Reference reference = referenceObject?.Reference;
                if (reference != null && reference.ParameterGroup.IsReference && !reference.PrototypeMode)
                {
                    if (referenceObject.Class?.HasLinkedNomenclatureType == true)
                    {
                        list.Add(referenceObject);
                    }
                }
            }

            // When nothing qualifies, the method returns a new empty dictionary rather than null,
            // so callers can enumerate or index the result without a null check.
            if (list.Count == 0)
            {
                return new Dictionary<Guid, NomenclatureObject>();
            }

            // The nomenclature reference of the first qualifying object serves the whole batch.
            // For example, with inputs [null, objectInPrototypeMode, a, b], only a and b reach the
            // list, and a's reference supplies the lookup for both.
            NomenclatureReference nomenclatureReference = list[0].Reference.GetNomenclatureReference();

            // A missing nomenclature reference and a null lookup result both become an empty
            // dictionary.
            Dictionary<Guid, NomenclatureObject> result = nomenclatureReference?.FindByLinkedObjects(list) ?? new Dictionary<Guid, NomenclatureObject>();
            return result;
        }

        /// <summary>
        /// Async twin of GetLinkedNomenclatureObjects, with the same filter and the same empty
        /// results. The token reaches only the final lookup, so the filtering loop itself can't be
        /// cancelled.
        /// </summary>
        [Obsolete("Use direct link to reference if exists")]
        public static async ValueTask<Dictionary<Guid, NomenclatureObject>> GetLinkedNomenclatureObjectsAsync(this IEnumerable<ReferenceObject> referenceObjects, CancellationToken token = default)
        {
            if (referenceObjects == null)
            {
                throw new ArgumentNullException(nameof(referenceObjects));
            }

            var list = new List<ReferenceObject>(referenceObjects is ICollection collection ? collection.Count : 4);
            foreach (ReferenceObject referenceObject in referenceObjects)
            {
                Reference reference = referenceObject?.Reference;
                if (reference != null && reference.ParameterGroup.IsReference && !reference.PrototypeMode)
                {
                    if (referenceObject.Class?.HasLinkedNomenclatureType == true)
                    {
                        list.Add(referenceObject);
                    }
                }
            }

            if (list.Count == 0)
            {
                return new Dictionary<Guid, NomenclatureObject>();
            }

            NomenclatureReference nomenclatureReference = list[0].Reference.GetNomenclatureReference();
            // Checked explicitly, because awaiting a null-propagated call would throw where the
            // synchronous form returns an empty dictionary.
            if (nomenclatureReference == null)
            {
                return new Dictionary<Guid, NomenclatureObject>();
            }

            return await nomenclatureReference.FindByLinkedObjectsAsync(list, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Dispatches any DesktopObject by type. Reference objects go through the save-set overload
        /// with no save set, so their session ends with EndChanges. Complex hierarchy links go
        /// through the link ModifyImpl, which takes only cancelOnError, so reload and applyChanges
        /// have no effect for links. Any other type, and null, match no case, and the action is
        /// never called.
        /// </summary>
        public static void Modify<TObject>(this TObject desktopObject, Action<TObject> action, bool cancelOnError = true, bool reload = false, bool applyChanges = false)
            where TObject : DesktopObject
        {
            switch (desktopObject)
            {
                case ReferenceObject referenceObject:
                    // The lambda adapts the caller's Action<TObject> to the ReferenceObject
                    // overload. It receives whatever instance ModifyImpl edits, which may be a
                    // freshly found current copy, cast back with 'as'.
                    referenceObject.Modify<ReferenceObject>(x => action(x as TObject), null, cancelOnError, reload, applyChanges);
                    break;
                case ComplexHierarchyLink hierarchyLink:
                    hierarchyLink.ModifyImpl<ComplexHierarchyLink>(x => action(x as TObject), cancelOnError);
                    break;
            }
        }

        /// <summary>
        /// Async form of the dispatcher above, with the same routing and the same silent no-op for
        /// unmatched types; the token is passed down on both paths.
        /// </summary>
        public static async Task ModifyAsync<TObject>(this TObject desktopObject, Action<TObject> action, bool cancelOnError = true, bool reload = false, bool applyChanges = false, CancellationToken token = default)
            where TObject : DesktopObject
        {
            switch (desktopObject)
            {
                case ReferenceObject referenceObject:
                    await referenceObject.ModifyAsync<ReferenceObject>(x => action(x as TObject), null, cancelOnError, reload, applyChanges, token).ConfigureAwait(false);
                    break;
                case ComplexHierarchyLink hierarchyLink:
                    await hierarchyLink.ModifyImplAsync(x => action(x as TObject), cancelOnError, token).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Overload for asynchronous edit code: the caller's function receives the object and the
        /// token, and its task is awaited before the session is ended.
        /// </summary>
        public static async Task ModifyAsync<TObject>(this TObject desktopObject, Func<TObject, CancellationToken, Task> func, bool cancelOnError = true, bool reload = false, bool applyChanges = false, CancellationToken token = default)
            where TObject : DesktopObject
        {
            switch (desktopObject)
            {
                case ReferenceObject referenceObject:
                    await referenceObject.ModifyAsync<ReferenceObject>(
                        (x, t) => func(x as TObject, t),
                        null, cancelOnError, reload, applyChanges, token).ConfigureAwait(false);
                    break;
                case ComplexHierarchyLink hierarchyLink:
                    await hierarchyLink.ModifyImplAsync(
                        (x, t) => func(x as TObject, t),
                        cancelOnError, token).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// Changes the object by FIRST BEGINNING the changes and then SAVING or SAVING with creating a new version if the objects are valid,
        /// or CANCELS changes if an exception occurs and the objects have changed their valid state.
        /// <para>Wrap the object in a reference saving context <paramref name="saveSet"/></para>
        /// </summary>
        /// <typeparam name="TObject">Type of reference object.</typeparam>
        /// <param name="referenceObject">Object.</param>
        /// <param name="action">Action on the object to be changed.</param>
        /// <param name="saveSet">Reference object save context.</param>
        /// <param name="cancelOnError">Whether to cancel saving the object if the called action throws an exception.</param>
        /// <param name="reload">Whether segments with object properties should be fully loaded.</param>
        /// <param name="applyChanges">Whether to apply changes to the object if a reference saving context is used.</param>
        /// <exception cref="DOCsException">Something went wrong.</exception>
        /// <exception cref="InvalidOperationException">The <paramref name="referenceObject"/> object is currently being changed.</exception>
        /// <exception cref="DesktopObjectOperationErrorException">Unable to check out object for editing.</exception>
        /// <exception cref="DesktopObjectOperationErrorException">Unable to cancel object check out for editing, object locked by another user for editing.</exception>
        /// <exception cref="EditNotActualCopyOfObjectException">Object editing is not available due to the creation of a newer version by another user (the current version of the object is outdated).</exception>
        /// <exception cref="EditDeletedInDesignContextObjectException">Object editing is not available because the object is deleted in the current design context.</exception>
        /// <exception cref="ChangeObjectClassException">Failed to switch the class of the object being edited.</exception>
        /// <exception cref="InvalidObjectException">Saving the changes made to the object, because the object is invalid.</exception>
        /// <exception cref="SaveObjectCancelledException">The choice was canceled.</exception>
        /// <exception cref="SaveObjectException">Unable to save the object.</exception>
        public static void Modify<TObject>(this TObject referenceObject, Action<TObject> action, ReferenceObjectSaveSet saveSet, bool cancelOnError = true, bool reload = false, bool applyChanges = false)
            where TObject : ReferenceObject
        {
            // Without a save set, the object's own EndChanges closes the session; with one, the
            // object is handed to saveSet.Add instead of being ended here.
            if (saveSet == null)
            {
                referenceObject.ModifyImpl((TObject x) => action(x), x => x.EndChanges(), cancelOnError, reload, applyChanges);
            }
            else
            {
                referenceObject.ModifyImpl((TObject x) => action(x), saveSet.Add, cancelOnError, reload, applyChanges);
            }
        }

        /// <summary>
        /// Async counterpart of the save-set Modify for synchronous edit code: the action runs
        /// inline, while ending the session (EndChangesAsync) or adding to the save set (AddAsync)
        /// is awaited, both under the same token.
        /// </summary>
        public static async Task ModifyAsync<TObject>(
            this TObject referenceObject,
            Action<TObject> action,
            ReferenceObjectSaveSet saveSet,
            bool cancelOnError = true,
            bool reload = false,
            bool applyChanges = false,
            CancellationToken token = default)
            where TObject : ReferenceObject
        {
            if (saveSet == null)
            {
                // If EndChangesAsync throws, for example on cancellation, the catch in
                // ModifyImplAsync handles the still-open session like any other failure.
                await referenceObject.ModifyImplAsync((TObject x) => action(x), async x => await x.EndChangesAsync(token).ConfigureAwait(false),
                    cancelOnError, reload, applyChanges, token).ConfigureAwait(false);
            }
            else
            {
                await referenceObject.ModifyImplAsync((TObject x) => action(x), async x => await saveSet.AddAsync(x, token).ConfigureAwait(false),
                    cancelOnError, reload, applyChanges, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Variant whose edit code is itself asynchronous; func is passed through unchanged, and
        /// the end step is chosen by saveSet exactly as in the other overloads.
        /// </summary>
        public static async Task ModifyAsync<TObject>(
            this TObject referenceObject,
            Func<TObject, CancellationToken, Task> func,
            ReferenceObjectSaveSet saveSet,
            bool cancelOnError = true,
            bool reload = false,
            bool applyChanges = false,
            CancellationToken token = default)
            where TObject : ReferenceObject
        {
            if (saveSet == null)
            {
                await referenceObject.ModifyImplAsync(func, async x => await x.EndChangesAsync(token).ConfigureAwait(false),
                    cancelOnError, reload, applyChanges, token).ConfigureAwait(false);
            }
            else
            {
                await referenceObject.ModifyImplAsync(func,
                    async x => await saveSet.AddAsync(x, token).ConfigureAwait(false),
                    cancelOnError, reload, applyChanges, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Core edit-session wrapper. endChanges records whether this call owns the session. If an
        /// outer caller is already changing the object, no BeginChanges or end step happens here,
        /// and only ApplyChanges may run. A null object or a null action makes the call a silent
        /// no-op.
        /// </summary>
        private static void ModifyImpl<TObject>(this TObject referenceObject, Action<TObject> action, Action<ReferenceObject> endAction, bool cancelOnError, bool reload, bool applyChanges)
            where TObject : ReferenceObject
        {
            if (referenceObject == null || action == null)
            {
                return;
            }

            // Captured once, before any step, so the catch block only touches a session that this
            // call opened.
            bool endChanges = !referenceObject.Changing;

            try
            {
                if (endChanges)
                {
                    // An outdated instance is swapped for the one the reference finds by id before
                    // editing starts. From here on the method works on that new instance and
                    // passes it to the action, while the caller's variable still holds the old
                    // one.
                    if (referenceObject.IsNotActual)
                    {
                        referenceObject = referenceObject.Reference.Find(referenceObject.Id) as TObject;
                    }

                    referenceObject.BeginChanges(reload);
                }

                action(referenceObject);

                // For an owned session, the chosen end step runs. For a borrowed session, it is
                // left open for the outer caller, and changes are pushed with ApplyChanges only
                // when applyChanges is set.
                if (endChanges)
                {
                    endAction(referenceObject);
                }
                else if (applyChanges)
                {
                    referenceObject.ApplyChanges();
                }
            }
            catch
            {
                // Cleanup touches only a session this call opened that is still open. With
                // cancelOnError false, the partial changes are ended or handed to the save set
                // anyway. If that end step throws, its exception replaces the original one;
                // otherwise the bare throw rethrows the original with its stack trace.
                if (endChanges && referenceObject.Changing)
                {
                    if (cancelOnError)
                    {
                        referenceObject.CancelChanges();
                    }
                    else
                    {
                        endAction(referenceObject);
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Async form of ModifyImpl for synchronous edit code: the lookup of a current copy,
        /// BeginChanges and the end step are awaited, while the action itself runs inline on the
        /// current thread.
        /// </summary>
        private static async Task ModifyImplAsync<TObject>(
            this TObject referenceObject,
            Action<TObject> action,
            Func<ReferenceObject, Task> endAction,
            bool cancelOnError,
            bool reload,
            bool applyChanges,
            CancellationToken token)
            where TObject : ReferenceObject
        {
            if (referenceObject == null || action == null)
            {
                return;
            }

            bool endChanges = !referenceObject.Changing;

            try
            {
                if (endChanges)
                {
                    if (referenceObject.IsNotActual)
                    {
                        ReferenceObject reference = await referenceObject.Reference.FindAsync(referenceObject.Id, token).ConfigureAwait(false);
                        referenceObject = reference as TObject;
                    }

                    await referenceObject.BeginChangesAsync(reload, token).ConfigureAwait(false);
                }

                action(referenceObject);

                if (endChanges)
                {
                    await endAction(referenceObject).ConfigureAwait(false);
                }
                else
                {
                    if (applyChanges)
                    {
                        await referenceObject.ApplyChangesAsync(token).ConfigureAwait(false);
                    }
                }
            }
            catch
            {
                if (endChanges && referenceObject.Changing)
                {
                    if (cancelOnError)
                    {
                        // Cancellation is the synchronous CancelChanges call, even on this async
                        // path.
                        referenceObject.CancelChanges();
                    }
                    else
                    {
                        await endAction(referenceObject).ConfigureAwait(false);
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Same flow as the overload above, but the edit code returns a task, which is awaited with
        /// the token before the end step. An exception from that task takes the same catch path as
        /// one thrown directly.
        /// </summary>
        private static async Task ModifyImplAsync<TObject>(
            this TObject referenceObject,
            Func<TObject, CancellationToken, Task> func,
            Func<ReferenceObject, Task> endAction,
            bool cancelOnError,
            bool reload,
            bool applyChanges,
            CancellationToken token)
            where TObject : ReferenceObject
        {
            if (referenceObject == null || func == null)
            {
                return;
            }

            bool endChanges = !referenceObject.Changing;

            try
            {
                if (endChanges)
                {
                    if (referenceObject.IsNotActual)
                    {
                        ReferenceObject reference = await referenceObject.Reference.FindAsync(referenceObject.Id, token).ConfigureAwait(false);
                        referenceObject = reference as TObject;
                    }

                    await referenceObject.BeginChangesAsync(reload, token).ConfigureAwait(false);
                }

                await func(referenceObject, token).ConfigureAwait(false);

                if (endChanges)
                {
                    await endAction(referenceObject).ConfigureAwait(false);
                }
                else if (applyChanges)
                {
                    await referenceObject.ApplyChangesAsync(token).ConfigureAwait(false);
                }
            }
            catch
            {
                if (endChanges && referenceObject.Changing)
                {
                    if (cancelOnError)
                    {
                        referenceObject.CancelChanges();
                    }
                    else
                    {
                        await endAction(referenceObject).ConfigureAwait(false);
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Edit-session wrapper for complex hierarchy links. It follows the same ownership rule as
        /// the reference-object version, but has no current-copy refresh, reload, save set or
        /// ApplyChanges; the end step is always the link's own EndChanges.
        /// </summary>
        private static void ModifyImpl<TObject>(this TObject hierarchyLink, Action<TObject> action, bool cancelOnError)
            where TObject : ComplexHierarchyLink
        {
            if (hierarchyLink == null || action == null)
            {
                return;
            }

            bool endChanges = !hierarchyLink.Changing;

            try
            {
                if (endChanges)
                {
                    hierarchyLink.BeginChanges();
                }

                action(hierarchyLink);

                if (endChanges)
                {
                    hierarchyLink.EndChanges();
                }
            }
            catch
            {
                // With cancelOnError false, the link's changes are saved through EndChanges even
                // though the action failed; the exception is still rethrown afterwards.
                if (endChanges && hierarchyLink.Changing)
                {
                    if (cancelOnError)
                    {
                        hierarchyLink.CancelChanges();
                    }
                    else
                    {
                        hierarchyLink.EndChanges();
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Async link wrapper: BeginChanges and CancelChanges stay synchronous, and only EndChanges
        /// is awaited, with the token.
        /// </summary>
        private static async Task ModifyImplAsync<TObject>(
            this TObject hierarchyLink,
            Action<TObject> action,
            bool cancelOnError,
            CancellationToken token)
            where TObject : ComplexHierarchyLink
        {
            if (hierarchyLink == null || action == null)
            {
                return;
            }

            bool endChanges = !hierarchyLink.Changing;

            try
            {
                if (endChanges)
                {
                    hierarchyLink.BeginChanges();
                }

                action(hierarchyLink);

                if (endChanges)
                {
                    await hierarchyLink.EndChangesAsync(token).ConfigureAwait(false);
                }
            }
            catch
            {
                if (endChanges && hierarchyLink.Changing)
                {
                    if (cancelOnError)
                    {
                        hierarchyLink.CancelChanges();
                    }
                    else
                    {
                        await hierarchyLink.EndChangesAsync(token).ConfigureAwait(false);
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Link wrapper for asynchronous edit code; the function's task is awaited before
        /// EndChangesAsync.
        /// </summary>
        private static async Task ModifyImplAsync<TObject>(
            this TObject hierarchyLink,
            Func<TObject, CancellationToken, Task> func,
            bool cancelOnError,
            CancellationToken token)
            where TObject : ComplexHierarchyLink
        {
            if (hierarchyLink == null || func == null)
            {
                return;
            }

            bool endChanges = !hierarchyLink.Changing;

            try
            {
                if (endChanges)
                {
                    hierarchyLink.BeginChanges();
                }

                await func(hierarchyLink, token).ConfigureAwait(false);

                if (endChanges)
                {
                    await hierarchyLink.EndChangesAsync(token).ConfigureAwait(false);
                }
            }
            catch
            {
                if (endChanges && hierarchyLink.Changing)
                {
                    if (cancelOnError)
                    {
                        hierarchyLink.CancelChanges();
                    }
                    else
                    {
                        await hierarchyLink.EndChangesAsync(token).ConfigureAwait(false);
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Changes the objects by FIRST BEGINNING the changes and then SAVING or SAVING with creating a new version if the objects are valid,
        /// or CANCELS changes if an exception occurs and the objects have changed their valid state.
        /// <para>Wrap the objects in a reference saving context <paramref name="saveSet"/></para>
        /// </summary>
        /// <typeparam name="TObject">Type of reference object.</typeparam>
        /// <typeparam name="TCollection">Type of collection.</typeparam>
        /// <param name="referenceObjects">Objects.</param>
        /// <param name="action">Action on the object to be changed.</param>
        /// <param name="saveSet">Reference object save context.</param>
        /// <param name="cancelOnError">Whether to cancel saving the object if the called action throws an exception.</param>
        /// <param name="reload">Whether segments with object properties should be fully loaded.</param>
        /// <param name="applyChanges">Whether to apply changes to the object if a reference saving context is used.</param>
        /// <exception cref="DOCsException">Something went wrong.</exception>
        /// <exception cref="InvalidOperationException">The <paramref name="referenceObjects"/> contains an object that is being changed.</exception>
        /// <exception cref="DesktopObjectOperationErrorException">Unable to check out objects for editing.</exception>
        /// <exception cref="DesktopObjectOperationErrorException">Unable to cancel objects check out for editing, object locked by another user for editing.</exception>
        /// <exception cref="EditNotActualCopyOfObjectException">Objects editing is not available due to the creation of a newer version by another user (the current version of the objects is outdated).</exception>
        /// <exception cref="EditDeletedInDesignContextObjectException">Objects editing is not available because the object is deleted in the current design context.</exception>
        /// <exception cref="ChangeObjectClassException">Failed to switch the class of the objects being edited.</exception>
        /// <exception cref="InvalidObjectException">Saving the changes made to the objects, because the object is invalid.</exception>
        /// <exception cref="SaveObjectCancelledException">The choice was canceled.</exception>
        /// <exception cref="SaveObjectException">Unable to save the objects.</exception>
        public static void Modify<TObject, TCollection>(this TCollection referenceObjects, Action<TCollection> action, ReferenceObjectSaveSet saveSet = null, bool cancelOnError = true, bool reload = false, bool applyChanges = false)
            where TObject : ReferenceObject
            where TCollection : IList<TObject>
        {
            // TObject appears only in a constraint, so C# can't infer it from the list, and
            // callers must spell out both type arguments. The end step is chosen by saveSet just
            // as in the single-object overload.
            if (saveSet == null)
            {
                ModifyImpl<TObject, TCollection>(referenceObjects, action, x => x.EndChanges(), cancelOnError, reload, applyChanges);
            }
            else
            {
                ModifyImpl<TObject, TCollection>(referenceObjects, action, saveSet.Add, cancelOnError, reload, applyChanges);
            }
        }

        private static void ModifyImpl<TObject, TCollection>(TCollection referenceObjects, Action<TCollection> action, Action<ReferenceObject> endAction, bool cancelOnError, bool reload, bool applyChanges)
            where TObject : ReferenceObject
            where TCollection : IList<TObject>
        {
            // Only a null action returns early; a null list goes on to ToDictionary, which throws
            // ArgumentNullException.
            if (action == null)
            {
                return;
            }

            // Records per-object ownership up front: true means this call opens and closes that
            // object's session. ToDictionary throws ArgumentException if the list holds the same
            // object twice, and a null element fails here too. Both happen before the try block,
            // so nothing has been begun yet.
            Dictionary<TObject, bool> endChangesMap = referenceObjects.ToDictionary(x => x, x => !x.Changing);

            try
            {
                // An index loop is used because outdated objects are replaced in place through the
                // list's indexer, so afterwards the list holds the instances that were actually
                // edited. Objects already being changed are skipped: they are neither refreshed
                // nor begun.
                for (int i = 0; i < referenceObjects.Count; i++)
                {
                    if (!endChangesMap[referenceObjects[i]])
                    {
                        continue;
                    }

                    if (referenceObjects[i].IsNotActual)
                    {
                        referenceObjects[i] = referenceObjects[i].Reference.Find(referenceObjects[i].Id) as TObject;
                    }

                    referenceObjects[i].BeginChanges(reload);
                }

                // The action sees the whole list once, after every owned object has been opened.
                action(referenceObjects);

                // Ends or applies object by object, in list order; if one end step throws, the
                // catch below handles every owned object that is still being changed.
                foreach (TObject referenceObject in referenceObjects)
                {
                    if (endChangesMap[referenceObject])
                    {
                        endAction(referenceObject);
                    }
                    else
                    {
                        if (applyChanges)
                        {
                            referenceObject.ApplyChanges();
                        }
                    }
                }
            }
            catch
            {
                // Example: with five owned objects and BeginChanges throwing on the third, the
                // first two are still changing and get cancelled, or ended when cancelOnError is
                // false. The fourth and fifth were never begun, so they are not changing and are
                // skipped.
                foreach (TObject referenceObject in referenceObjects)
                {
                    if (endChangesMap[referenceObject] && referenceObject.Changing)
                    {
                        if (cancelOnError)
                        {
                            referenceObject.CancelChanges();
                        }
                        else
                        {
                            endAction(referenceObject);
                        }
                    }
                }

                throw;
            }
        }

        /// <summary>
        /// Try to get the actual copy of the object and start editing it. 
        /// Unlocks the object if it is locked for editing. 
        /// If the class needs to be changed, then <see cref="BeginChanges(ClassObject)" /> method is called.
        /// </summary>
        public static bool TryActualBeginChanges<TReferenceObject>(
            ref TReferenceObject referenceObject,
            ClassObject classObject = null)
            where TReferenceObject : ReferenceObject
        {
            // Shorthand that drops the failure message and leaves unlock at false, so an object of
            // a reference without desktop support is never unlocked on this path.
            return TryActualBeginChanges(ref referenceObject, out _, classObject);
        }

        /// <summary>
        /// Try to get the actual copy of the object and start editing it; the synchronous form of
        /// <see cref="TryActualBeginChangesAsync{TReferenceObject}"/>: the object used (possibly
        /// another instance) comes back through <paramref name="referenceObject"/>, a failure's
        /// reason through <paramref name="message"/>.
        /// </summary>
        public static bool TryActualBeginChanges<TReferenceObject>(
            ref TReferenceObject referenceObject,
            out string message,
            ClassObject classObject = null,
            bool unlock = false)
            where TReferenceObject : ReferenceObject
        {
            // The message stays null on success; every false return below sets it, except the one
            // for a null input.
            message = null;

            if (referenceObject == null)
                return false;

            // An object already being changed is returned as is, with no refresh, lock or class
            // handling.
            if (referenceObject.Changing)
                return true;

            // A version that is not current is replaced by the object the reference finds under
            // the same id, using a one-term filter. Through ref, the caller sees the new instance
            // even if the method fails later.
            if (!referenceObject.IsActualVersion)
            {
                Reference reference = referenceObject.Reference;
                using (Filter filter = GetObjectFilter(reference, referenceObject.Id))
                {
                    referenceObject = reference.FindOne(filter, null) as TReferenceObject;

                    if (referenceObject == null)
                    {
                        message = DOCs.Resources.Strings.Messages.ObjectNotFoundException;
                        return false;
                    }
                }
            }

            // References with desktop support resolve the lock before editing. An unlocked object
            // is checked out. One locked by another user is taken over through UndoCheckOut and
            // CheckOut only when CanUndoCheckOut allows it; otherwise the method fails and the
            // message shows the lock holder. An object checked out for delete is undone and
            // checked out again. Any other lock state passes the switch untouched.
            if (referenceObject.Reference.ParameterGroup.SupportsDesktop)
            {
                switch (referenceObject.LockState)
                {
                    case ReferenceObjectLockState.None:
                        referenceObject.CheckOut(false);
                        break;
                    case ReferenceObjectLockState.LockedByOtherUser:
                        if (referenceObject.CanUndoCheckOut)
                        {
                            // goto case jumps into the CheckedOutForDelete branch to reuse its
                            // undo-then-check-out sequence.
                            goto case ReferenceObjectLockState.CheckedOutForDelete;
                        }
                        else
                        {
                            message = string.Format(DOCs.Resources.Strings.Messages.ObjectLockedByUserErrorFormat, referenceObject, referenceObject.SystemFields.ClientView);
                            return false;
                        }
                    case ReferenceObjectLockState.CheckedOutForDelete:
                        referenceObject.UndoCheckOut();
                        referenceObject.CheckOut(false);
                        break;
                }
            }
            else if (unlock)
            {
                // Only references without desktop support honour unlock; for those with desktop
                // support, the switch above decides.
                referenceObject.Unlock();
            }

            // When the object is being edited as a stand-alone copy, the last of those copies
            // becomes the working object. If that copy is already changing, it is the result, and
            // nothing further is begun.
            if (referenceObject.StandAloneChanging)
            {
                referenceObject = (TReferenceObject)referenceObject.StandAloneCopies.Last();
                if (referenceObject.Changing)
                    return true;
            }

            // A requested class that differs from the current one is applied by
            // BeginChanges(classObject), which both starts editing and switches the class; the
            // object it returns becomes the working object. Any exception becomes a false result
            // whose message names the object, both classes and the exception text.
            if (classObject != null && referenceObject.Class != classObject)
            {
                try
                {
                    referenceObject = referenceObject.BeginChanges(classObject) as TReferenceObject;
                }
                catch (Exception exception)
                {
                    message = $"{string.Format(DOCs.Resources.Strings.Texts.ChangeObjectClassErrorFormat, referenceObject, referenceObject.Class, classObject)}. {exception.Message}";
                    return false;
                }
            }
            else if (referenceObject.IsNotActual)
            {
                // Outdated copy with no class change: the reference and id are saved first, so the
                // object can still be found if the working variable ends up null. When
                // TryBeginChanges returns false, its out object, cast with 'as' and possibly null,
                // replaces the working object; if that is null, a fresh lookup by id follows.
                Reference reference = referenceObject.Reference;
                int id = referenceObject.Id;

                if (!referenceObject.TryBeginChanges(out ReferenceObject tmpObject))
                {
                    referenceObject = tmpObject as TReferenceObject;
                }

                if (referenceObject == null)
                {
                    using (Filter filter = GetObjectFilter(reference, id))
                    {
                        referenceObject = reference.FindOne(filter, null) as TReferenceObject;
                    }
                }
            }

            // Reached with null only when one of the lookups or 'as' casts above produced nothing.
            if (referenceObject == null)
            {
                message = DOCs.Resources.Strings.Messages.ObjectNotFoundException;
                return false;
            }

            // Anything still not being changed is begun here; objects already opened by the class
            // change, by TryBeginChanges or as a stand-alone copy skip this block.
            if (!referenceObject.Changing)
            {
                ParameterGroup parameterGroup = referenceObject.Reference.ParameterGroup;

                // Editing is refused only when all four conditions hold: configuration settings
                // are supported, the hierarchy type is not complex, design contexts are supported,
                // and the object is flagged as deleted in the current design context.
                if (parameterGroup.SupportsConfigurationSettings &&
                           parameterGroup.HierarchyType != ReferenceHierarchyType.Complex &&
                           parameterGroup.SupportsDesignContexts &&
                           referenceObject.SystemFields.DeletedInDesignContext)
                {
                    message = DOCs.Resources.Strings.Messages.EditDeletedInDesignContextObjectError;
                    return false;
                }

                try
                {
                    referenceObject.BeginChanges(false);
                }
                catch (EditNotActualCopyOfObjectException exception)
                {
                    // A newer version appeared between the checks and BeginChanges, so the current
                    // copy is found by id and begun once more. A second failure is not caught
                    // here; it reaches the caller as an exception, not as a false result.
                    referenceObject = referenceObject.Reference.Find(referenceObject.Id) as TReferenceObject;
                    if (referenceObject == null)
                    {
                        message = exception.Message;
                        return false;
                    }

                    referenceObject.BeginChanges(false);
                }
            }

            return true;

            // Builds a filter that matches exactly one object id, through a single Equal term on
            // the ObjectId system parameter; callers dispose it with using.
            static Filter GetObjectFilter(Reference reference, int id)
            {
                var filter = new Filter(reference.ParameterGroup);
                filter.Terms.AddTerm(reference.ParameterGroup[SystemParameterType.ObjectId], ComparisonOperator.Equal, id,
                    Array.Empty<ParameterGroup>());
                return filter;
            }
        }

        /// <summary>
        /// Try to get the actual copy of the object and start editing it. 
        /// Unlocks the object if it is locked for editing. 
        /// If the class needs to be changed, then <see cref="BeginChanges(ClassObject)" /> method is called.
        /// </summary>
        public static async ValueTask<(bool Result, TReferenceObject ReferenceObject, string Message)> TryActualBeginChangesAsync<TReferenceObject>(
            TReferenceObject referenceObject,
            ClassObject classObject = null,
            bool unlock = false,
            CancellationToken token = default)
            where TReferenceObject : ReferenceObject
        {
            // Async twin of the ref/out overload. Async methods can't take ref or out parameters,
            // so the working object and the message come back in the tuple. Result, object and
            // message follow the same rules, including a message on every failure except a null
            // input.
            string message = null;

            if (referenceObject == null)
            {
                return (false, referenceObject, message);
            }

            if (referenceObject.Changing)
            {
                return (true, referenceObject, message);
            }

            if (!referenceObject.IsActualVersion)
            {
                Reference reference = referenceObject.Reference;
                using (Filter filter = GetObjectFilter(reference, referenceObject.Id))
                {
                    referenceObject = await reference.FindOneAsync(filter, null, token).ConfigureAwait(false) as TReferenceObject;

                    if (referenceObject == null)
                    {
                        message = DOCs.Resources.Strings.Messages.ObjectNotFoundException;
                        return (false, referenceObject, message);
                    }
                }
            }

            if (referenceObject.Reference.ParameterGroup.SupportsDesktop)
            {
                switch (referenceObject.LockState)
                {
                    case ReferenceObjectLockState.None:
                        await referenceObject.CheckOutAsync(false, token).ConfigureAwait(false);
                        break;
                    case ReferenceObjectLockState.LockedByOtherUser:
                        if (referenceObject.CanUndoCheckOut)
                        {
                            goto case ReferenceObjectLockState.CheckedOutForDelete;
                        }
                        else
                        {
                            message = string.Format(DOCs.Resources.Strings.Messages.ObjectLockedByUserErrorFormat, referenceObject, referenceObject.SystemFields.ClientView);
                            return (false, referenceObject, message);
                        }
                    case ReferenceObjectLockState.CheckedOutForDelete:
                        await referenceObject.UndoCheckOutAsync(token).ConfigureAwait(false);
                        await referenceObject.CheckOutAsync(false, token).ConfigureAwait(false);
                        break;
                }
            }
            else if (unlock)
            {
                await referenceObject.UnlockAsync(token).ConfigureAwait(false);
            }

            if (referenceObject.StandAloneChanging)
            {
                referenceObject = (TReferenceObject)referenceObject.StandAloneCopies.Last();
                if (referenceObject.Changing)
                {
                    return (true, referenceObject, message);
                }
            }

            if (classObject != null && referenceObject.Class != classObject)
            {
                try
                {
                    // BeginChanges stays synchronous in this async method, as do TryBeginChanges
                    // below and the final BeginChanges; only lookups, check-out and unlock are
                    // awaited.
                    referenceObject = referenceObject.BeginChanges(classObject) as TReferenceObject;
                }
                catch (Exception exception)
                {
                    message = GetChangeClassErrorMessage(referenceObject, classObject, exception);
                    return (false, referenceObject, message);
                }
            }
            else if (referenceObject.IsNotActual)
            {
                Reference reference = referenceObject.Reference;
                int id = referenceObject.Id;

                if (!referenceObject.TryBeginChanges(out ReferenceObject tmpObject))
                {
                    referenceObject = tmpObject as TReferenceObject;
                }

                if (referenceObject == null)
                {
                    using (Filter filter = GetObjectFilter(reference, id))
                    {
                        referenceObject = await reference.FindOneAsync(filter, null, token).ConfigureAwait(false) as TReferenceObject;
                    }
                }
            }

            if (referenceObject == null)
            {
                message = DOCs.Resources.Strings.Messages.ObjectNotFoundException;
                return (false, referenceObject, message);
            }

            if (!referenceObject.Changing)
            {
                ParameterGroup parameterGroup = referenceObject.Reference.ParameterGroup;

                if (parameterGroup.SupportsConfigurationSettings &&
                           parameterGroup.HierarchyType != ReferenceHierarchyType.Complex &&
                           parameterGroup.SupportsDesignContexts &&
                           referenceObject.SystemFields.DeletedInDesignContext)
                {
                    message = DOCs.Resources.Strings.Messages.EditDeletedInDesignContextObjectError;
                    return (false, referenceObject, message);

                }

                try
                {
                    referenceObject.BeginChanges(false);
                }
                catch (EditNotActualCopyOfObjectException exception)
                {
                    referenceObject = await referenceObject.Reference.FindAsync(referenceObject.Id, token).ConfigureAwait(false) as TReferenceObject;
                    if (referenceObject == null)
                    {
                        message = exception.Message;
                        return (false, referenceObject, message);
                    }

                    referenceObject.BeginChanges(false);
                }
            }

            return (true, referenceObject, message);

            // Produces the same text that the synchronous overload builds inline: the formatted
            // class-change error, then '. ' and the exception message.
            static string GetChangeClassErrorMessage(ReferenceObject referenceObject, ClassObject classObject, Exception exception)
            {
                return $"{string.Format(DOCs.Resources.Strings.Texts.ChangeObjectClassErrorFormat, referenceObject, referenceObject.Class, classObject)}. {exception.Message}";
            }

            // Same one-id filter as in the synchronous overload; each method keeps its own static
            // local copy.
            static Filter GetObjectFilter(Reference reference, int id)
            {
                var filter = new Filter(reference.ParameterGroup);
                filter.Terms.AddTerm(reference.ParameterGroup[SystemParameterType.ObjectId], ComparisonOperator.Equal, id,
                    Array.Empty<ParameterGroup>());
                return filter;
            }
        }

        /// <summary>
        /// Takes the actual copy of the object for editing (<see cref="TryActualBeginChanges{TReferenceObject}(ref TReferenceObject, out string, ClassObject, bool)"/>,
        /// the copy used comes back through <paramref name="referenceObject"/>), calls the action and
        /// ends the changes (<see cref="TryEndChanges{TReferenceObject}"/>); an object that can't be
        /// taken for editing throws with the reason.
        /// </summary>
        public static void ModifyActual<TReferenceObject>(ref TReferenceObject referenceObject, Action<TReferenceObject> action, bool unlock = false)
            where TReferenceObject : ReferenceObject
        {
            // Fails loudly where TryActualBeginChanges would return false. A null object throws
            // ArgumentNullException, and any other failure throws InvalidOperationException
            // carrying the returned message.
            if (referenceObject == null)
                throw new ArgumentNullException(nameof(referenceObject));

            if (!TryActualBeginChanges(ref referenceObject, out string message, null, unlock))
                throw new InvalidOperationException(message);

            // Runs the action on the object that TryActualBeginChanges left in referenceObject,
            // which the caller also sees. The session is ended afterwards, or cancelled if the
            // action throws.
            referenceObject.TryEndChanges(action);
        }

        /// <summary>
        /// Modifies the object if he have <see cref="ReferenceObject.BeginChanges()" /> by calling the specified action and then ends the changes. 
        /// If the changes are cancelled with exception, then the changes are also cancelled.
        /// </summary>
        public static void TryEndChanges<TReferenceObject>(this TReferenceObject referenceObject, Action<TReferenceObject> action = null)
            where TReferenceObject : ReferenceObject
        {
            // TryEndChanges never begins changes. For an object that is not being changed, the
            // action still runs but there is no session to end, and a failure is simply rethrown.
            // With a null action it only ends an open session.
            if (referenceObject == null)
            {
                throw new ArgumentNullException(nameof(referenceObject));
            }

            try
            {
                if (action != null)
                {
                    action(referenceObject);
                }

                if (referenceObject.Changing)
                {
                    referenceObject.EndChanges();
                }
            }
            catch
            {
                // Any exception, whether from the action or from EndChanges itself, cancels a
                // still-open session before being rethrown.
                if (referenceObject.Changing)
                {
                    referenceObject.CancelChanges();
                }

                throw;
            }
        }

        /// <summary>
        /// Deletes the hierarchy links from the stand-alone copy whether parent or child objects are deleted before saving.
        /// </summary>
        public static void RemoveNotActualParentLinks(this ReferenceObject referenceObject)
        {
            if (referenceObject == null)
            {
                throw new ArgumentNullException(nameof(referenceObject));
            }

            // Only complex hierarchies are handled; for any other hierarchy type the method
            // returns at once with nothing changed.
            if (referenceObject.Reference.ParameterGroup.HierarchyType != ReferenceHierarchyType.Complex)
            {
                return;
            }

            List<ComplexHierarchyLink> hierarchyLinks = referenceObject.GetChangedHierarchyLinks();

            // No changed links, null or empty, means there is nothing to remove.
            if (hierarchyLinks.IsNullOrEmpty())
            {
                return;
            }

            // Walks from the last link to the first. For each link whose parent object is deleted,
            // RaiseDeleteEvent must return true before the link is removed with DeleteInternal;
            // otherwise the method throws. Links removed earlier in the walk stay removed: with
            // links [A, B, C] whose parents are all deleted and B refused, C is gone, B throws,
            // and A is left untouched.
            for (int i = hierarchyLinks.Count - 1; i >= 0; i--)
            {
                ComplexHierarchyLink hierarchyLink = hierarchyLinks[i];
                if (hierarchyLink.ParentObject.IsDeleted)
                {
                    if (referenceObject.RaiseDeleteEvent(hierarchyLink))
                    {
                        hierarchyLink.DeleteInternal();
                    }
                    else
                    {
                        throw new InvalidOperationException(
                            string.Format(DOCs.Resources.Strings.Messages.CanNotDeleteHierarchyLink, hierarchyLink));
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of hierarchy links that have changes in the current design environment.
        /// </summary>
        public static List<ComplexHierarchyLink> GetChangedHierarchyLinks(this IEnumerable<ReferenceObject> objects)
        {
            // Collects the changed links of every object into one new list, in input order.
            // Objects that report null or no links add nothing, and an empty input gives an empty
            // list rather than null.
            if (objects == null)
            {
                throw new ArgumentNullException(nameof(objects));
            }

            List<ComplexHierarchyLink> changedHierarchyLinks = new List<ComplexHierarchyLink>();

            foreach (ReferenceObject obj in objects)
            {
                List<ComplexHierarchyLink> hierarchyLinks = obj.GetChangedHierarchyLinks();

                if (!hierarchyLinks.IsNullOrEmpty())
                {
                    changedHierarchyLinks.AddRange(hierarchyLinks);
                }
            }

            return changedHierarchyLinks;
        }

        /// <summary>
        /// Getting the value of a standard or extended parameter for an object or a hierarchy link by path.
        /// </summary>
        /// <param name="obj">The object for which the search is performed</param>
        /// <param name="path">The path to the desired parameter.</param>
        /// <param name="parentLink">Parent link of the object. You can specify the parent link in cases:
        /// 1) obj is a copy of the object (for example, obtained through <see cref="ReferenceObject.GetCopy()"/>.
        /// In this case, the <see cref="ReferenceObject.MainCopy"/> object will be used;
        /// 2) obj is a linked object of a reference for which the context of a certain parent object is installed (see <see cref="Reference.LinkedParentObject"/>).
        /// In this case, the default linked parent object will be used.</param>
        /// <param name="throwOnError">Flag indicating that an exception should be thrown in case of an error, or an error message should be written to the parameter value.</param>
        /// <returns>The value of a parameter for an object or a hierarchy link by path.</returns>
        public static ObjectValue GetObjectValue(this DesktopObject obj, ReferencePath path, ComplexHierarchyLink parentLink = null, bool throwOnError = false)
        {
            // Dispatch by runtime type: reference objects use parentLink, while hierarchy links
            // ignore it. A null obj matches no type pattern and, like any other DesktopObject
            // type, ends in a parameterless ArgumentException.
            switch (obj)
            {
                case ReferenceObject refObject:
                    return refObject.GetObjectValue(path, parentLink, throwOnError);
                case ComplexHierarchyLink link:
                    return link.GetObjectValue(path, throwOnError);
                default:
                    throw new ArgumentException();
            }
        }

        /// <summary>
        /// Returns a hyperlink to the item properties window.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="serverAddress"></param>
        public static string GetPropertyHyperlink(this ReferenceObject obj, string serverAddress = null)
        {
            // Builds the query string from the reference id and the object id, so reference 12 and
            // object 345 give refId=12&objId=345. The string goes to the internal URL generator
            // together with the reference's connection, the OpenPropertiesInNewWindow command and
            // the optional serverAddress.
            if (obj != null)
                return Internal.UrlGenerator.GetHyperlink(obj.Reference.Connection, "OpenPropertiesInNewWindow", $"refId={obj.Reference.Id}&objId={obj.Id}", serverAddress);
            else
                throw new ArgumentNullException(nameof(obj));
        }

        /// <summary>
        /// Returns a hyperlink to the item properties window.
        /// </summary>
        /// <param name="obj"></param>       
        /// <param name="serverAddress"></param>
        /// <param name="token"></param>
        public static ValueTask<string> GetPropertyHyperlinkAsync(this ReferenceObject obj, string serverAddress = null, CancellationToken token = default)
        {
            // Not declared async: the method returns the generator's ValueTask directly, so a null
            // obj throws at the call itself, not inside the returned task.
            if (obj != null)
                return Internal.UrlGenerator.GetHyperlinkAsync(obj.Reference.Connection, "OpenPropertiesInNewWindow", $"refId={obj.Reference.Id}&objId={obj.Id}", serverAddress, token);
            else
                throw new ArgumentNullException(nameof(obj));
        }

        /// <summary>
        /// Returns a hyperlink to the item.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="serverAddress"></param>
        public static string GetHyperlink(this ReferenceObject obj, string serverAddress = null)
        {
            // Same query string as the properties link, e.g. refId=12&objId=345, but with the
            // OpenReferenceWindow command.
            if (obj != null)
                return Internal.UrlGenerator.GetHyperlink(obj.Reference.Connection, "OpenReferenceWindow", $"refId={obj.Reference.Id}&objId={obj.Id}", serverAddress);
            else
                throw new ArgumentNullException(nameof(obj));
        }

        /// <summary>
        /// Returns a hyperlink to the item.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="serverAddress"></param>
        /// <param name="token"></param>
        public static ValueTask<string> GetHyperlinkAsync(this ReferenceObject obj, string serverAddress = null, CancellationToken token = default)
        {
            // Returns the generator's task directly, as GetPropertyHyperlinkAsync does; only the
            // command name differs from that method.
            if (obj != null)
                return Internal.UrlGenerator.GetHyperlinkAsync(obj.Reference.Connection, "OpenReferenceWindow", $"refId={obj.Reference.Id}&objId={obj.Id}", serverAddress, token);
            else
                throw new ArgumentNullException(nameof(obj));
        }

        /// <summary>
        /// Returns a hyperlink to the file.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="serverAddress"></param>
        public static string GetFileHyperlink(this FileObject file, string serverAddress = null)
        {
            // A file is addressed by its own id only, so file 77 gives fileId=77; the file's
            // reference supplies just the connection.
            if (file != null)
                return Internal.UrlGenerator.GetHyperlink(file.Reference.Connection, "OpenFile", $"fileId={file.Id}", serverAddress);
            else
                throw new ArgumentNullException(nameof(file));
        }

        /// <summary>
        /// Returns a hyperlink to the file.
        /// </summary>
        /// <param name="file"></param>
        /// <param name="serverAddress"></param>
        /// <param name="token"></param>
        public static ValueTask<string> GetFileHyperlinkAsync(this FileObject file, string serverAddress = null, CancellationToken token = default)
        {
            // Async form of GetFileHyperlink. As with the other async link builders, the argument
            // is checked synchronously before any task exists.
            if (file != null)
                return Internal.UrlGenerator.GetHyperlinkAsync(file.Reference.Connection, "OpenFile", $"fileId={file.Id}", serverAddress, token);
            else
                throw new ArgumentNullException(nameof(file));
        }
    }
}
