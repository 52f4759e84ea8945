/*
 * Looks up the originals of reference objects and hierarchy links edited in a design context, and
 * asks the server which of them have changed applicability in a given context. The obsolete
 * "FromMainContext" methods clone the reference and switch the clone's settings to the main design
 * context for the duration of a load. They load by an IsOneOf filter on the inputs' OriginalId
 * values and keep each loaded item whose Id matches some input's OriginalId. The GetOriginals
 * methods instead read the active design context from the reference settings, keep only inputs
 * belonging to that context, and pass them to the GetHierarchyLinkOriginals or
 * GetReferenceObjectOriginals helpers. The applicability methods drop inputs that already belong
 * to this context, send the remaining ids to the server, and map the returned ids back to the
 * input items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.RPC.Client;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    public partial class DesignContextObject : SpecialReferenceObject<DesignContextsReference>
    {
        #region Методы

        #region Получение оригиналов объектов и иерархических связей

        /// <summary>
        /// Returns the links from the main design context whose Id equals the OriginalId of an
        /// input link, optionally copied onto the caller's reference.
        /// </summary>
        [Obsolete("Use GetOriginals")] // as GetOriginals()/await GetOriginalsAsync()
        public static List<ComplexHierarchyLink> GetLinksFromMainContext(IReadOnlyCollection<ComplexHierarchyLink> links, bool copyToOriginalReference = false)
        {
            // The early exit comes before GetReference, which is therefore never handed an empty
            // collection.
            if (links.IsNullOrEmpty())
            {
                return new List<ComplexHierarchyLink>();
            }

            // Capacity is the input count; the result can hold fewer links when some originals are
            // not found.
            List<ComplexHierarchyLink> newLinks = new List<ComplexHierarchyLink>(links.Count);

            // The reference that owns the input links is kept in originalReference so the results
            // can be copied back onto it at the end.
            Reference originalReference = GetReference(links);

            // The load runs on a separate reference object with the same Id, so only the clone's
            // settings are switched below, not those of the caller's reference.
            var reference = originalReference.Connection.CreateReference(originalReference.Id);
            // Special settings, when present, replace the clone's default configuration, so the
            // main-context settings below are built from them.
            if (originalReference.SpecialConfigurationSettings != null)
            {
                reference.ConfigurationSettings = originalReference.SpecialConfigurationSettings;
            }

            // The copy constructor keeps every other setting and overrides only the design
            // context, with ApplyDesignContext turned on so the load is filtered by that context.
            var newSettings = new ConfigurationSettings(reference.ConfigurationSettings)
            {
                ApplyDesignContext = true,
                DesignContext = reference.Connection.References.DesignContexts.MainContext
            };

            // The new settings hold only inside this block; the using statement releases the hold
            // when the block ends, including when the load throws.
            using (reference.ChangeAndHoldConfigurationSettings(newSettings))
            {
                // The path runs from the parameter group through the hierarchy group to its
                // HierarchyLinkId system parameter, so the filter below matches links by link id.
                ReferencePath path = new ReferencePath(reference.ParameterGroup);
                path.AddGroup(reference.ParameterGroup.HierarchyGroup);
                path.AddParameter(reference.ParameterGroup.HierarchyGroup.SystemParameters.Find(SystemParameterType.HierarchyLinkId));
                Filter filter = new Filter(reference.ParameterGroup);
                // Distinct sends each original id once; for example, inputs with OriginalIds 5, 5
                // and 7 produce the term values 5 and 7.
                filter.Terms.AddTerm(path, ComparisonOperator.IsOneOf, links.Select(l => l.OriginalId).Distinct());
                // The loader runs in the ParentsOneLevel direction, and the loop below keeps only
                // the loaded links whose Id was actually requested.
                var loader = reference.CreateRecursiveLoader(filter, null, null, RelationLoadSettings.RecursiveLoadDirection.ParentsOneLevel, false);

                loader.Load();
                
                foreach(var link in loader.GetLoadedHierarchyLinks())
                {
                    // Any scans every input link for each loaded link, so the cost grows with
                    // loaded links times input links.
                    if (links.Any(l => l.OriginalId == link.Id))
                    {
                        newLinks.Add(link);
                    }
                }
            }

            // Each found link is replaced by the result of CopyAllTo(originalReference), which
            // ties the results to the caller's reference instead of the temporary clone.
            if(copyToOriginalReference)
            {
                newLinks = newLinks.Select(x => x.CopyAllTo(originalReference)).ToList();
            }

            return newLinks;
        }

        /// <summary>
        /// This is the asynchronous form of the main-context link lookup. It has no copy option,
        /// does not apply SpecialConfigurationSettings to the clone, and loads in the Parents
        /// direction.
        /// </summary>
        [Obsolete("Use GetOriginalsAsync")] // as GetOriginals()/await GetOriginalsAsync()
        public static async Task<List<ComplexHierarchyLink>> GetLinksFromMainContextAsync(IReadOnlyCollection<ComplexHierarchyLink> links, CancellationToken token = default)
        {
            if (links.IsNullOrEmpty())
            {
                return new List<ComplexHierarchyLink>();
            }

            List<ComplexHierarchyLink> originalLinks = new List<ComplexHierarchyLink>(links.Count);

            var reference = GetReference(links);

            // The variable is reassigned to a fresh reference with the same Id, so the settings
            // change below affects only that new object.
            reference = reference.Connection.CreateReference(reference.Id);

            var newSettings = new ConfigurationSettings(reference.ConfigurationSettings)
            {
                ApplyDesignContext = true,
                DesignContext = reference.Connection.References.DesignContexts.MainContext
            };

            using (reference.ChangeAndHoldConfigurationSettings(newSettings))
            {
                ReferencePath path = new ReferencePath(reference.ParameterGroup);
                path.AddGroup(reference.ParameterGroup.HierarchyGroup);
                path.AddParameter(reference.ParameterGroup.HierarchyGroup.SystemParameters.Find(SystemParameterType.HierarchyLinkId));
                Filter filter = new Filter(reference.ParameterGroup);
                filter.Terms.AddTerm(path, ComparisonOperator.IsOneOf, links.Select(l => l.OriginalId).Distinct());
                var loader = reference.CreateRecursiveLoader(filter, null, null, RelationLoadSettings.RecursiveLoadDirection.Parents, false);

                // The token can cancel the load; ConfigureAwait(false) lets the continuation run
                // without the caller's synchronization context.
                await loader.LoadAsync(token).ConfigureAwait(false);

                foreach (var link in loader.GetLoadedHierarchyLinks())
                {
                    if (links.Any(l => l.OriginalId == link.Id))
                    {
                        originalLinks.Add(link);
                    }
                }
            }

            return originalLinks;
        }

        /// <summary>
        /// Returns an empty list when there are no input links or the reference settings have no
        /// active design context. Otherwise it returns the originals of the links that belong to
        /// that active context.
        /// </summary>
        public static List<ComplexHierarchyLink> GetOriginals(IReadOnlyCollection<ComplexHierarchyLink> links, bool copyToOriginalReference = false)
        {
            if (links.IsNullOrEmpty())
            {
                return new List<ComplexHierarchyLink>();
            }

            Reference originalReference = GetReference(links);

            var reference = originalReference.Connection.CreateReference(originalReference.Id);
            if (originalReference.SpecialConfigurationSettings != null)
            {
                reference.ConfigurationSettings = originalReference.SpecialConfigurationSettings;
            }

            // The active context is read from the clone, whose settings equal the source's special
            // settings when those are set.
            DesignContextObject activeContext = reference.ConfigurationSettings.ActiveDesignContext;

            // When no design context is active, no input can belong to one, so the method returns
            // an empty result instead of querying.
            if (activeContext == null)
            {
                return new List<ComplexHierarchyLink>();
            }

            // Links from any other design context are dropped without notice; the Where is lazy
            // and is only evaluated when the helper enumerates it.
            var links_ = GetHierarchyLinkOriginals(links.Where(o => o.SystemFields.DesignContextId == activeContext.Id), reference);
            if (copyToOriginalReference)
            {
                // The copy happens after the lookup, so the helper always works on the clone and
                // only the returned links are moved to the caller's reference.
                links_ = links_.Select(x => x.CopyAllTo(originalReference)).ToList();
            }
            return links_;
        }

        /// <summary>
        /// Follows the same steps as the synchronous GetOriginals for links; the token is passed
        /// only to the helper call.
        /// </summary>
        public static async Task<List<ComplexHierarchyLink>> GetOriginalsAsync(IReadOnlyCollection<ComplexHierarchyLink> links, bool copyToOriginalReference = false, CancellationToken token = default)
        {
            if (links.IsNullOrEmpty())
            {
                return new List<ComplexHierarchyLink>();
            }

            Reference originalReference = GetReference(links);

            var reference = originalReference.Connection.CreateReference(originalReference.Id);
            if (originalReference.SpecialConfigurationSettings != null)
            {
                reference.ConfigurationSettings = originalReference.SpecialConfigurationSettings;
            }

            DesignContextObject activeContext = reference.ConfigurationSettings.ActiveDesignContext;

            if (activeContext == null)
            {
                return new List<ComplexHierarchyLink>();
            }
            var links_ = await GetHierarchyLinkOriginalsAsync(links.Where(o => o.SystemFields.DesignContextId == activeContext.Id), reference, token).ConfigureAwait(false);
            if (copyToOriginalReference)
            {
                links_ = links_.Select(x => x.CopyAllTo(originalReference)).ToList();
            }
            return links_;
        }

        /// <summary>
        /// Returns the main-context objects whose Id equals the OriginalId of an input object.
        /// loadChildren takes effect only for references with the Simple hierarchy type.
        /// </summary>
        [Obsolete("Use GetOriginals")] // as GetOriginals()/await GetOriginalsAsync()
        public static List<ReferenceObject> GetObjectsFromMainContext(IEnumerable<ReferenceObject> referenceObjects, bool loadChildren)
        {
            if (referenceObjects.IsNullOrEmpty())
            {
                return new List<ReferenceObject>(0);
            }

            // referenceObjects is enumerated several times in this method: Count, First, Select,
            // and Any once for each loaded object.
            List<ReferenceObject> originalObjects = new List<ReferenceObject>(referenceObjects.Count());

            var reference = GetReference(referenceObjects, true, true);
            // Configuration settings are taken from the first input object's reference only.
            reference.ConfigurationSettings = referenceObjects.First().Reference.ConfigurationSettings;

            var newSettings = new ConfigurationSettings(reference.ConfigurationSettings)
            {
                ApplyDesignContext = true,
                DesignContext = reference.Connection.References.DesignContexts.MainContext
            };

            using (reference.ChangeAndHoldConfigurationSettings(newSettings))
            {
                ReferencePath path = new ReferencePath(reference.ParameterGroup);
                // The filter matches objects by their ObjectId system parameter against the
                // inputs' distinct OriginalId values.
                path.AddParameter(reference.ParameterGroup.SystemParameters.Find(SystemParameterType.ObjectId));
                Filter filter = new Filter(reference.ParameterGroup);
                filter.Terms.AddTerm(path, ComparisonOperator.IsOneOf, referenceObjects.Select(o => o.SystemFields.OriginalId).Distinct());

                List<ReferenceObject> mainContextObjects = new List<ReferenceObject>();
                // Simple hierarchies use a recursive loader with NotLoad, which loads the filtered
                // objects without their relations. Other hierarchy types use a plain list loader.
                if (reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
                {
                    var treeLoader = reference.CreateRecursiveLoader(filter, null, null, RelationLoadSettings.RecursiveLoadDirection.NotLoad, false);
                    treeLoader.Load();
                    mainContextObjects.AddRange(treeLoader.GetObjects());

                    if (loadChildren)
                    {
                        // Children are loaded recursively while the main-context settings are
                        // still held, so the child loads run under the same settings.
                        mainContextObjects.ForEach(o => o.Children.RecursiveLoad());
                    }
                }
                else
                {
                    var listLoader = reference.CreateLoader(filter, null, null);
                    listLoader.Load();
                    mainContextObjects.AddRange(listLoader.GetObjects());
                }
                
                // Only loaded objects whose Id appears as some input's OriginalId are returned, in
                // the order the loader produced them.
                foreach(var obj in mainContextObjects)
                {
                    if (referenceObjects.Any(o => o.SystemFields.OriginalId == obj.Id))
                    {
                        originalObjects.Add(obj);
                    }
                }
            }

            return originalObjects;
        }

        /// <summary>
        /// This is the asynchronous form of the main-context object lookup, with the token passed
        /// to every load.
        /// </summary>
        [Obsolete("Use GetOriginalsAsync")] // as GetOriginals()/await GetOriginalsAsync()
        public static async Task<List<ReferenceObject>> GetObjectsFromMainContextAsync(IEnumerable<ReferenceObject> referenceObjects, bool loadChildren, CancellationToken token = default)
        {
            if (referenceObjects.IsNullOrEmpty())
            {
                return new List<ReferenceObject>(0);
            }

            List<ReferenceObject> originalObjects = new List<ReferenceObject>(referenceObjects.Count());

            var reference = GetReference(referenceObjects, true, true);
            reference.ConfigurationSettings = referenceObjects.First().Reference.ConfigurationSettings;

            var newSettings = new ConfigurationSettings(reference.ConfigurationSettings)
            {
                ApplyDesignContext = true,
                DesignContext = reference.Connection.References.DesignContexts.MainContext
            };

            using (reference.ChangeAndHoldConfigurationSettings(newSettings))
            {
                ReferencePath path = new ReferencePath(reference.ParameterGroup);
                path.AddParameter(reference.ParameterGroup.SystemParameters.Find(SystemParameterType.ObjectId));
                Filter filter = new Filter(reference.ParameterGroup);
                filter.Terms.AddTerm(path, ComparisonOperator.IsOneOf, referenceObjects.Select(o => o.SystemFields.OriginalId).Distinct());

                List<ReferenceObject> mainContextObjects = new List<ReferenceObject>();
                if (reference.ParameterGroup.HierarchyType == ReferenceHierarchyType.Simple)
                {
                    PartialRecursiveCollection treeLoader = reference.CreateRecursiveLoader(filter, null, null, RelationLoadSettings.RecursiveLoadDirection.NotLoad, false);
                    await treeLoader.LoadAsync(token).ConfigureAwait(false);
                    mainContextObjects.AddRange(await treeLoader.GetObjectsAsync(token).ConfigureAwait(false));

                    if (loadChildren)
                    {
                        // Child collections are loaded one after another, each awaited before the
                        // next starts.
                        foreach (var obj in mainContextObjects)
                        {
                            await obj.Children.RecursiveLoadAsync(token).ConfigureAwait(false);
                        };
                    }
                }
                else
                {
                    var listLoader = reference.CreateLoader(filter, null, null);

                    await listLoader.LoadAsync(token).ConfigureAwait(false);
                    mainContextObjects.AddRange(await listLoader.GetObjectsAsync(token).ConfigureAwait(false));
                }

                foreach (var obj in mainContextObjects)
                {
                    if (referenceObjects.Any(o => o.SystemFields.OriginalId == obj.Id))
                    {
                        originalObjects.Add(obj);
                    }
                }
            }

            return originalObjects;
        }

        /// <summary>
        /// Returns an empty list when there are no inputs or no design context is active. Otherwise
        /// it returns the originals of the input objects that belong to the active context.
        /// </summary>
        public static List<ReferenceObject> GetOriginals(IEnumerable<ReferenceObject> referenceObjects, bool loadChildren)
        {
            if (referenceObjects.IsNullOrEmpty())
            {
                return new List<ReferenceObject>();
            }

            var reference = GetReference(referenceObjects, true, true);
            
            // The fetched reference takes the first input object's settings, so the active context
            // below comes from that object's reference.
            reference.ConfigurationSettings = referenceObjects.First().Reference.ConfigurationSettings;

            DesignContextObject activeContext = reference.ConfigurationSettings.ActiveDesignContext;

            if (activeContext == null)
            {
                return new List<ReferenceObject>();
            }

            // ToArray materializes the filtered objects once before the helper receives them.
            return GetReferenceObjectOriginals(referenceObjects.Where(o => o.SystemFields.DesignContextId == activeContext.Id).ToArray(), reference, loadChildren);
        }

        /// <summary>
        /// Follows the same steps as the synchronous GetOriginals for objects, with the token
        /// passed to the helper.
        /// </summary>
        public static async Task<List<ReferenceObject>> GetOriginalsAsync(IEnumerable<ReferenceObject> referenceObjects, bool loadChildren, CancellationToken token = default)
        {
            if (referenceObjects.IsNullOrEmpty())
            {
                return new List<ReferenceObject>();
            }

            var reference = GetReference(referenceObjects, true, true);

            reference.ConfigurationSettings = referenceObjects.First().Reference.ConfigurationSettings;

            DesignContextObject activeContext = reference.ConfigurationSettings.ActiveDesignContext;

            if (activeContext == null)
            {
                return new List<ReferenceObject>();
            }

            return await GetReferenceObjectOriginalsAsync(referenceObjects.Where(o => o.SystemFields.DesignContextId == activeContext.Id).ToArray(), reference, loadChildren, token).ConfigureAwait(false);
        }

        #endregion

        #region Нахождение объектов, у которых изменилась применимость в текущем контексте применимости.

        /// <summary>
        /// Maps each input object that is not in this context to the conflict state the server
        /// reports for it. A null argument throws ArgumentNullException.
        /// </summary>
        public Dictionary<ReferenceObject, SelroLia.DOCs.Common.ConflictWithOriginal> GetObjectsWithChangedApplicability(IEnumerable<ReferenceObject> referenceObjects)
        {
            if (referenceObjects == null)
                throw new ArgumentNullException(nameof(referenceObjects));

            // Objects whose DesignContextId differs from this context's Id are the ones checked;
            // objects already in this context never appear in the result.
            var originals = referenceObjects.Where(o => o.SystemFields.DesignContextId != this.Id).ToList();

            if (originals.Count == 0)
            {
                return new Dictionary<ReferenceObject, ConflictWithOriginal>();
            }

            // The reference is taken from the first input object, not from the first filtered one.
            var reference = referenceObjects.First().Reference;
            // When the parameter group does not support applicability, the result is an empty
            // dictionary and the server is never called.
            if (!reference.ParameterGroup.SupportsApplicability)
            {
                return new Dictionary<ReferenceObject, ConflictWithOriginal>();
            }

            // The server receives the reference Id, the ids of the filtered objects, this
            // context's Id and a null final argument.
            var changedStates = this.Reference.Connection.Server.CheckApplicabilityChangedInContext(
                reference.Id,
                originals.Select(o => o.Id).ToList(),
                Id, null);

            Dictionary<ReferenceObject, SelroLia.DOCs.Common.ConflictWithOriginal> returnResult = new Dictionary<ReferenceObject, SelroLia.DOCs.Common.ConflictWithOriginal>();
            foreach (var id in changedStates)
            {
                // Each returned key is matched back to the first filtered object with that Id.
                // First throws InvalidOperationException if the server returns an id that is not
                // among them, and each value is cast to ConflictWithOriginal.
                returnResult.Add(originals.First(o => id.Key == o.Id), (ConflictWithOriginal)id.Value);
            }

            return returnResult;
        }

        /// <summary>
        /// Follows the same steps as the synchronous object check, using the server's asynchronous
        /// call with the token.
        /// </summary>
        public async Task<Dictionary<ReferenceObject, SelroLia.DOCs.Common.ConflictWithOriginal>> GetObjectsWithChangedApplicabilityAsync(IEnumerable<ReferenceObject> referenceObjects, CancellationToken token = default)
        {
            if (referenceObjects == null)
                throw new ArgumentNullException(nameof(referenceObjects));

            var originals = referenceObjects.Where(o => o.SystemFields.DesignContextId != this.Id).ToList();

            if (originals.Count == 0)
            {
                return new Dictionary<ReferenceObject, ConflictWithOriginal>();
            }

            // The reference Id sent to the server comes from the first input object.
            var reference = referenceObjects.First().Reference;

            var changedStates = await this.Reference.Connection.Server.CheckApplicabilityChangedInContextAsync(
                reference.Id,
                originals.Select(o => o.Id).ToList(),
                Id, token).ConfigureAwait(false);

            Dictionary<ReferenceObject, SelroLia.DOCs.Common.ConflictWithOriginal> returnResult = new Dictionary<ReferenceObject, SelroLia.DOCs.Common.ConflictWithOriginal>();
            foreach (var id in changedStates)
            {
                returnResult.Add(originals.First(o => id.Key == o.Id), (ConflictWithOriginal)id.Value);
            }

            return returnResult;
        }

        /// <summary>
        /// Maps each input link that is not in this context to the conflict state the server
        /// reports for it. A null argument throws ArgumentNullException.
        /// </summary>
        public Dictionary<ComplexHierarchyLink, SelroLia.DOCs.Common.ConflictWithOriginal> GetLinksWithChangedApplicability(IEnumerable<ComplexHierarchyLink> hierarchyLinks)
        {
            if (hierarchyLinks == null)
                throw new ArgumentNullException(nameof(hierarchyLinks));

            // Only links whose DesignContextId differs from this context's Id are sent to the
            // server.
            var originals = hierarchyLinks.Where(o => o.SystemFields.DesignContextId != this.Id).ToList();

            if (originals.Count == 0)
            {
                return new Dictionary<ComplexHierarchyLink, ConflictWithOriginal>();
            }

            // The reference Id sent to the server comes from the first input link.
            var reference = hierarchyLinks.First().Reference;
            var changedStates = this.Reference.Connection.Server.CheckApplicabilityChangedInContext(
                reference.Id,
                originals.Select(o => o.Id).ToList(),
                Id, null);

            Dictionary<ComplexHierarchyLink, SelroLia.DOCs.Common.ConflictWithOriginal> returnResult = new Dictionary<ComplexHierarchyLink, SelroLia.DOCs.Common.ConflictWithOriginal>();
            foreach (var id in changedStates)
            {
                // Returned link ids are matched back to the first filtered link with that Id, and
                // each value is cast to ConflictWithOriginal.
                returnResult.Add(originals.First(o => id.Key == o.Id), (ConflictWithOriginal)id.Value);
            }

            return returnResult;
        }

        /// <summary>
        /// Follows the same steps as the synchronous link check, using the server's asynchronous
        /// call with the token.
        /// </summary>
        public async Task<Dictionary<ComplexHierarchyLink, SelroLia.DOCs.Common.ConflictWithOriginal>> GetLinksWithChangedApplicabilityAsync(IEnumerable<ComplexHierarchyLink> hierarchyLinks, CancellationToken token = default)
        {
            if (hierarchyLinks == null)
                throw new ArgumentNullException(nameof(hierarchyLinks));

            var originals = hierarchyLinks.Where(o => o.SystemFields.DesignContextId != this.Id).ToList();

            if (originals.Count == 0)
            {
                return new Dictionary<ComplexHierarchyLink, ConflictWithOriginal>();
            }

            var reference = hierarchyLinks.First().Reference;
            var changedStates = await this.Reference.Connection.Server.CheckApplicabilityChangedInContextAsync(
                reference.Id,
                originals.Select(o => o.Id).ToList(),
                Id, token).ConfigureAwait(false);

            Dictionary<ComplexHierarchyLink, SelroLia.DOCs.Common.ConflictWithOriginal> returnResult = new Dictionary<ComplexHierarchyLink, SelroLia.DOCs.Common.ConflictWithOriginal>();
            foreach (var id in changedStates)
            {
                // As in the synchronous version, an id the server returns that matches no filtered
                // link makes First throw.
                returnResult.Add(originals.First(o => id.Key == o.Id), (ConflictWithOriginal)id.Value);
            }

            return returnResult;
        }

        #endregion

        #endregion
    }
}
