/*
 * Reloads reference objects from the server, either one at a time through a direct path or in
 * batches grouped by their Reference. BeginReload drops objects that are being changed or that
 * BeginReloadObject declines, and groups the rest by Reference. For each group, PrepareSettings
 * builds the load settings, the server keys and the server-side options, and a single server
 * request fetches the data for the whole group. CompleteReload then hands each returned data
 * object to its ReferenceObject. The synchronous and asynchronous entry points share these helpers
 * and differ only in how the server is called.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Internal
{
    internal static class ReferenceReloading
    {
        /// <summary>
        /// Delegates to the full overload with no additional settings.
        /// </summary>
        public static void Reload(IEnumerable<ReferenceObject?>? objects, bool throwOnError = true)
        {
            Reload(objects, null, throwOnError);
        }

        /// <summary>
        /// Each entry of additionalSettings applies to the group whose Reference.ParameterGroup.Id
        /// equals the entry's MasterGroup.Id; groups with no matching entry fall back to settings
        /// built from the reference defaults.
        /// </summary>
        public static void Reload(IEnumerable<ReferenceObject?>? objects, IReadOnlyCollection<LoadSettings>? additionalSettings, bool throwOnError = true)
        {
            if (objects is null)
                return;

            // Materialized once so that Count, First and the grouping pass do not enumerate the
            // caller's sequence again.
            IReadOnlyCollection<ReferenceObject?> referenceObjects = objects.TakeReadOnlyCollection();

            if (referenceObjects.Count == 0)
                return;

            // Кривая ветка - быстрый способ загрузить/перезагрузить один объект
            if (referenceObjects.Count == 1 && additionalSettings?.Count == 0)
            {
                if (referenceObjects.First() is { Changing: false } reference)
                {
                    int referenceId = reference.Reference.ParameterGroup.Id;
                    LoadSettings? loadSettings = additionalSettings?.FirstOrDefault(l => l.MasterGroup.Id == referenceId);
                    _ = reference.ReloadObject(throwOnError, false, out _, loadSettings);
                }

                return;
            }

            // Objects that are null, marked Changing, or for which BeginReloadObject returned a
            // value are left out, so the map can be empty even when the input was not.
            Dictionary<Reference, List<ReferenceObject>>? referencedObjects = BeginReload(referenceObjects, throwOnError, false);

            if (referencedObjects.Count == 0)
                return;

            foreach ((Reference reference, List<ReferenceObject> referenceObjectSet) in referencedObjects)
            {
                {
                    int referenceId = reference.ParameterGroup.Id;
                    // Settings are matched by the parameter group id, as in the async version.
                    LoadSettings? loadSettings = additionalSettings?.FirstOrDefault(l => l.MasterGroup.Id == referenceId);

                    Dictionary<int, ReferenceDataObject>? loadedObjects = null;

                    var (settings, keys, serverSettings, configurationObject) = PrepareSettings(reference, referenceObjectSet, loadSettings);
                    try
                    {
                        // One request per reference group; the result is keyed by object Id, which
                        // CompleteReload uses to match rows back to objects.
                        loadedObjects = reference.Connection.Server.GetReferenceDataObjects(reference.Id, keys, serverSettings, false, null);
                    }
                    catch (ObjectLockErrorException)
                    {
                        // Before the lock error propagates, every object in the current group runs
                        // its existence check; groups later in the map are not reloaded at all.
                        referenceObjectSet.ForEach(ro => ro._baseObject.CheckExistence(true));
                        throw;
                    }

                    CompleteReload(loadedObjects, referenceObjectSet, settings, configurationObject, throwOnError);
                }
            }
        }

        public static ValueTask ReloadAsync(IEnumerable<ReferenceObject>? objects, bool throwOnError = true, CancellationToken token = default)
        {
            return ReloadAsync(objects, null, throwOnError, token);
        }

        /// <summary>
        /// Mirrors the synchronous Reload, with the token passed to the single-object reload and to
        /// every server request.
        /// </summary>
        public static async ValueTask ReloadAsync(IEnumerable<ReferenceObject>? objects, IReadOnlyCollection<LoadSettings>? additionalSettings, bool throwOnError = true, CancellationToken token = default)
        {
            if (objects is null)
                return;

            IReadOnlyCollection<ReferenceObject?> referenceObjects = objects.TakeReadOnlyCollection();

            if (referenceObjects.Count == 0)
                return;

            // Кривая ветка - быстрый способ загрузить/перезагрузить один объект
            if (referenceObjects.Count == 1)
            {
                if (additionalSettings?.Count == 0)
                {
                    if (referenceObjects.First() is { Changing: false } reference)
                    {
                        int referenceId = reference.Reference.ParameterGroup.Id;
                        LoadSettings? loadSettings = additionalSettings?.FirstOrDefault(l => l.MasterGroup.Id == referenceId);
                        await reference.ReloadObjectAsync(throwOnError, false, loadSettings, token).ConfigureAwait(false);
                    }

                    return;
                }
            }

            Dictionary<Reference, List<ReferenceObject>>? referencedObjects = BeginReload(referenceObjects, throwOnError, false);

            if (referencedObjects.Count == 0)
                return;

            foreach ((Reference reference, List<ReferenceObject> referenceObjectSet) in referencedObjects)
            {
                {
                    int referenceId = reference.ParameterGroup.Id;
                    LoadSettings? loadSettings = additionalSettings?.FirstOrDefault(l => l.MasterGroup.Id == referenceId);

                    Dictionary<int, ReferenceDataObject>? loadedObjects = null;

                    var (settings, keys, serverSettings, configurationObject) = PrepareSettings(reference, referenceObjectSet, loadSettings);
                    try
                    {
                        // Groups are awaited one after another, so requests for different
                        // references are never in flight at the same time.
                        loadedObjects = await reference.Connection.Server.GetReferenceDataObjectsAsync(reference.Id, keys, serverSettings, false, token).ConfigureAwait(false);
                    }
                    catch (ObjectLockErrorException)
                    {
                        referenceObjectSet.ForEach(ro => ro._baseObject.CheckExistence(true));
                        throw;
                    }

                    CompleteReload(loadedObjects, referenceObjectSet, settings, configurationObject, throwOnError);
                }
            }
        }

        /// <summary>
        /// Each list is presized to the whole input count, since any single reference could own
        /// every object.
        /// </summary>
        private static Dictionary<Reference, List<ReferenceObject>> BeginReload(IReadOnlyCollection<ReferenceObject?> objects, bool throwOnError, bool lockObject)
        {
            // ReferenceComparer decides which Reference instances count as the same key, and
            // therefore which objects share one server request.
            var objectMap = new Dictionary<Reference, List<ReferenceObject>>(ReferenceComparer.Instance);

            foreach (ReferenceObject? referenceObject in objects)
            {
                if (referenceObject is { Changing: false })
                {
                    // A non-null result from BeginReloadObject means the object is handled outside
                    // the batch and is not queued.
                    if (referenceObject.BeginReloadObject(throwOnError, lockObject, out _).HasValue)
                        continue;

                    if (!objectMap.TryGetValue(referenceObject.Reference, out var resultSet))
                    {
                        resultSet = new List<ReferenceObject>(objects.Count);
                        objectMap.Add(referenceObject.Reference, resultSet);
                    }

                    resultSet.Add(referenceObject);
                }
            }

            return objectMap;
        }

        /// <summary>
        /// Returns everything a group request needs, with the keys in the same order as
        /// referenceObjects.
        /// </summary>
        private static (LoadSettings settings, GuidKey[] keys, DataLoadSettings serverSettings, bool configurationObject) PrepareSettings(
            Reference reference,
            List<ReferenceObject> referenceObjects,
            LoadSettings? additionalSettings)
        {
            LoadSettings settings = GetLoadedParametersSettings(reference, referenceObjects, additionalSettings);
            var configurationObject = false;
            GuidKey[] keys = new GuidKey[referenceObjects.Count];

            for (var i = 0; i < referenceObjects.Count; i++)
            {
                BaseObject baseObject = referenceObjects[i]._baseObject;
                
                keys[i] = baseObject.GetServerKey();

                // A single object with a known HasChildren value is enough to make the whole group
                // request children counts.
                if (baseObject.ObjectInfo.HasChildren.HasValue)
                    configurationObject = true;
            }

            DataLoadSettings serverSettings = settings.ToServerSettings(true);
            serverSettings.LoadChildrenCount = configurationObject;
            // Only enum values that appear as a flag on at least one object's state are sent. For
            // example, if one object has flag X and another has flag Y, the list holds X and Y in
            // enum order, and flags that no object has are left out. A member whose value is zero
            // passes HasFlag for any state, so it is always included.
            serverSettings.States = AdvancedEnumsExtensions.EnumHelper<ReferenceDataObject.States>.AllValues
                                           .Where(v => referenceObjects.Any(ro => ro._baseObject.ObjectInfo.State.HasFlag(v))).ToList();

            return (settings, keys, serverSettings, configurationObject);
        }

        /// <summary>
        /// Throws if the server returned no map. Objects found in the map finish their reload. A
        /// missing object throws only when throwOnError is set and its existence check returns
        /// true; otherwise it is left untouched.
        /// </summary>
        private static void CompleteReload(Dictionary<int, ReferenceDataObject>? dataObjectMap, List<ReferenceObject> referenceObjects, LoadSettings loadSettings, bool configurationObject, bool throwOnError)
        {
            if (dataObjectMap is null)
                throw new InvalidOperationException(nameof(dataObjectMap));

            foreach (ReferenceObject referenceObject in referenceObjects)
            {
                if (dataObjectMap.TryGetValue(referenceObject.Id, out ReferenceDataObject? dataObject))

                    _ = referenceObject.EndReloadObject(dataObject, loadSettings, throwOnError, out _, configurationObject);

                else if (throwOnError && referenceObject._baseObject.CheckExistence(true))
                    throw new InvalidOperationException(Resources.Strings.Messages.LoadObjectFromServerError);
            }
        }

        /// <summary>
        /// Explicit settings are returned as they are, so LoadBinaryParameters is not forced on
        /// them and every object's AppendLoadedParametersSettings is skipped.
        /// </summary>
        private static LoadSettings GetLoadedParametersSettings(Reference reference, IEnumerable<ReferenceObject> objects, LoadSettings? additionalSettings)
        {
            if (additionalSettings is not null)
                return additionalSettings;

            // Cloning keeps the reference's own LoadSettings from being changed by the additions
            // below.
            LoadSettings settings = (LoadSettings)reference.LoadSettings.Clone();
            settings.LoadBinaryParameters = true;

            foreach (ReferenceObject referenceObject in objects)
            {
                // Each object adds the parameters it already has loaded, so the reload fetches at
                // least what every object in the group currently holds.
                referenceObject.AppendLoadedParametersSettings(settings);
            }

            return settings;
        }
    }
}
