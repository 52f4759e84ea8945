/*
 * Loads objects by id into the static reference named in the link settings. It can widen the
 * result with objects along the configured hierarchy direction, and then fills the relation tree
 * for the whole list. The sync and async paths mirror each other step by step.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Internal;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Links;

namespace SelroLia.DOCs.Model.Entities.Internal
{
    internal static class ReferenceLoader
    {
        /// <summary>
        /// The id getter is invoked only after a static reference is found, so ids are not computed
        /// when there is nothing to load them into.
        /// </summary>
        public static void LoadInStatic(EntityLinkLoadSettings loadSettings, Func<ICollection<int>> getIds)
        {
            var staticReference = loadSettings.StaticReference;
            if (staticReference == null)
                return;

            LoadInStaticCore(loadSettings, staticReference, getIds());
        }

        public static async ValueTask LoadInStaticAsync(EntityLinkLoadSettings loadSettings, Func<ICollection<int>> getIds)
        {
            var staticReference = loadSettings.StaticReference;
            if (staticReference == null)
                return;

            await LoadInStaticCoreAsync(loadSettings, staticReference, getIds()).ConfigureAwait(false);
        }

        /// <summary>
        /// These overloads pass StaticReference on without a null check, so callers must ensure it
        /// is set.
        /// </summary>
        public static void LoadInStatic(EntityLinkLoadSettings loadSettings, ICollection<int> objectIds)
        {
            LoadInStaticCore(loadSettings, loadSettings.StaticReference, objectIds);
        }

        public static ValueTask LoadInStaticAsync(EntityLinkLoadSettings loadSettings, ICollection<int> objectIds)
        {
            return LoadInStaticCoreAsync(loadSettings, loadSettings.StaticReference, objectIds);
        }

        private static void LoadInStaticCore(EntityLinkLoadSettings loadSettings,
            Reference reference,
            ICollection<int> objectIds)
        {
            List<ReferenceObject> loadingObjects;
            // Only the find runs inside the held scope; the recursive load and the tree fill
            // happen after the scope is released.
            using (reference.ClearAndHoldUseConfigurationSettings())
            {
                loadingObjects = reference.Find(objectIds);
            }

            // If nothing matches, the load ends before any recursive load or tree fill.
            if (loadingObjects.Count == 0)
                return;

            if (loadSettings.StaticReferenceHierarchyDirection != RelationLoadSettings.RecursiveLoadDirection.None)
            {
                // Hierarchy objects are appended to the same list, so RelationTree.Fill sees both
                // the requested objects and those reached recursively.
                loadingObjects.AddRange(reference.RecursiveLoad(loadingObjects,
                    loadSettings.StaticReferenceHierarchyDirection));
            }

            RelationTree.Fill(loadingObjects, reference.LoadSettings);
        }

        private static async ValueTask LoadInStaticCoreAsync(EntityLinkLoadSettings loadSettings,
            Reference reference,
            ICollection<int> objectIds)
        {
            List<ReferenceObject> loadingObjects;
            using (reference.ClearAndHoldUseConfigurationSettings())
            {
                // The scope stays held across the awaited find.
                loadingObjects = await reference.FindAsync(objectIds).ConfigureAwait(false);
            }

            if (loadingObjects.Count == 0)
                return;

            if (loadSettings.StaticReferenceHierarchyDirection != RelationLoadSettings.RecursiveLoadDirection.None)
            {
                loadingObjects.AddRange(await reference.RecursiveLoadAsync(loadingObjects,
                    loadSettings.StaticReferenceHierarchyDirection).ConfigureAwait(false));
            }

            await RelationTree.FillAsync(loadingObjects, reference.LoadSettings).ConfigureAwait(false);
        }
    }
}
