/*
 * Holds the checks a design context runs before it creates substitutes or moves and copies
 * changes, plus helpers that copy applicability records, pick the reference to work in and load
 * the originals of substitutes. Most validators share one pattern: checks run in a fixed order,
 * and the first that fails either returns false when throwOnError is false or throws with a
 * localized message. Applicability copying reads records under one set of configuration settings
 * and writes copies under another, switching between them with disposable holders on the
 * applicability reference. Originals are loaded with design-context filtering turned off, so
 * objects are fetched by OriginalId regardless of context.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.BlobData.Extensions;
using SelroLia.DOCs.Model.BlobData.Readers;
using SelroLia.DOCs.Model.BlobData.Writers;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References.Applicability;
using SelroLia.DOCs.Model.References.Applicability.LegacyStructure;
using SelroLia.DOCs.Model.References.Files;
using SelroLia.DOCs.Model.References.Nomenclature.DesignContexts;
using SelroLia.DOCs.Model.References.ObjectClasses;
using SelroLia.DOCs.Model.References.Recycle;
using SelroLia.DOCs.Model.Search;
using SelroLia.DOCs.Model.Structure;
using SelroLia.DOCs.Model.References.StructureTypes;
using SelroLia.DOCs.Model.Properties;
using SelroLia.DOCs.Model.References.Versions;
using SelroLia.DOCs.Model.ChangesDocumentation.ChangeBehaviors;
using SelroLia.DOCs.Model.Objects;
using SelroLia.DOCs.Resources.Strings;
using SelroLia.DOCs.Model.References.ApplicabilityMatrix;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
    /// <summary>
    /// Класс, представляющий конструкторский контекст.
    /// Определяет фильр объектов и ссылок, группу признаков и структурный тип.
    /// </summary>
    public partial class DesignContextObject : SpecialReferenceObject<DesignContextsReference>
    {
        /// <summary>
        /// Reads the applicability records of every key object and adds an unsaved copy of each for
        /// the object that key maps to. When delete is true the records are read under new settings
        /// for the parent of the current design context, or for the main context, instead of the
        /// caller's settings.
        /// </summary>
        private static void CopyApplicability(
            Dictionary<DesktopObject, DesktopObject> dictionary,
            bool delete)
        {
            // A null or empty map returns here, which also keeps First() below from throwing.
            if (dictionary.IsNullOrEmpty())
            {
                return;
            }

            // Connection, references and settings come from the first key only, so every key is
            // taken to share that key's reference.
            var key = dictionary.Keys.First();
            var reference = key.Reference;
            var serverConnection = reference.Connection;
            var applicabilityReference = serverConnection.References.ProductsApplicability;
            var configurationSettings = reference.ConfigurationSettings;
            // With delete false, the source and target settings are the same object, so both
            // holders below apply identical settings.
            var mainConfigurationSettings = configurationSettings;
            if (delete)
            {
                // Example: when the current context has a Parent that is a DesignContextObject,
                // records are read under that parent; when DesignContext is null or has no such
                // parent, they are read under MainContext.
                var designContext = serverConnection.References.DesignContexts.MainContext;
                if (configurationSettings.DesignContext?.Parent is DesignContextObject parent)
                {
                    designContext = parent;
                }

                mainConfigurationSettings = new ConfigurationSettings(serverConnection)
                {
                    ApplyDesignContext = true,
                    DesignContext = designContext
                };
                mainConfigurationSettings.SetToday();
            }

            // The outer holder keeps the source settings on the applicability reference for the
            // read, and disposing it restores the settings that were there before.
            using (applicabilityReference.ChangeAndHoldConfigurationSettings(mainConfigurationSettings))
            {
                // All key guids go in one batched request rather than one request per object.
                var applicabilities = applicabilityReference.GetApplicability(dictionary.Keys.Select(l => l.Guid));
                // The inner holder switches to the caller's settings before copies are created, so
                // the copies are made under the target context; the nested usings undo the
                // settings in reverse order.
                using (applicabilityReference.ChangeAndHoldConfigurationSettings(configurationSettings))
                {
                    foreach (var applicability in applicabilities)
                    {
                        // The target is found by a linear scan that matches the record's
                        // ObjectGuid against key guids, so the cost grows with the number of
                        // records times the map size.
                        var desktopObject = dictionary.FirstOrDefault(pair => pair.Key.Guid == applicability.ObjectGuid.Value).Value;
                        // The conflict mark is passed on before the deleted check, so a record
                        // deleted in the design context still marks its target.
                        if (applicability.SystemFields.ConflictWithOriginal != ConflictWithOriginal.None)
                        {
                            SetConflictWithOriginal(desktopObject);
                        }

                        if (applicability.SystemFields.DeletedInDesignContext)
                        {
                            continue;
                        }

                        var objectGuid = desktopObject.Guid;
                        // The copy is pointed at the target's Guid and Id, and CopyRecordsFrom
                        // then brings over the source record's nested records.
                        var newApplicability = applicability.CreateCopy() as IntervalReferenceObject;
                        newApplicability.ObjectGuid.Value = objectGuid;
                        newApplicability.LinkedObjectID.Value = desktopObject.Id;
                        newApplicability.CopyRecordsFrom(applicability);

                        // Nothing is saved here; the copies stay pending in the applicability
                        // reference.
                        applicabilityReference.AddUnsavedApplicability(newApplicability);
                    }
                }
            }
        }

        /// <summary>
        /// Async twin of CopyApplicability with the same steps. Using declarations keep both
        /// holders alive until the method ends, and ConfigureAwait(false) means the loop and
        /// disposal may run on a thread-pool thread.
        /// </summary>
        private static async ValueTask CopyApplicabilityAsync(
            Dictionary<DesktopObject, DesktopObject> dictionary,
            bool delete,
            CancellationToken token = default)
        {
            if (dictionary.IsNullOrEmpty())
            {
                return;
            }

            var key = dictionary.Keys.First();
            var reference = key.Reference;
            var serverConnection = reference.Connection;
            var applicabilityReference = serverConnection.References.ProductsApplicability;
            var configurationSettings = reference.ConfigurationSettings;
            var mainConfigurationSettings = configurationSettings;
            if (delete)
            {
                var designContext = serverConnection.References.DesignContexts.MainContext;
                if (configurationSettings.DesignContext?.Parent is DesignContextObject parent)
                {
                    designContext = parent;
                }

                mainConfigurationSettings = new ConfigurationSettings(serverConnection)
                {
                    ApplyDesignContext = true,
                    DesignContext = designContext
                };
                mainConfigurationSettings.SetToday();
            }

            // The source holder stays in place until the method returns, not just for the read;
            // the target holder is then pushed on top of it.
            using var sourceCtxHolder = applicabilityReference.ChangeAndHoldConfigurationSettings(mainConfigurationSettings);
            var applicabilities = await applicabilityReference
                .GetApplicabilityAsync(dictionary.Keys.Select(l => l.Guid), token)
                .ConfigureAwait(false);

            // Using declarations dispose in reverse order, so the target settings are removed
            // first and the source holder then restores what it replaced.
            using var targetCtxHolder = applicabilityReference.ChangeAndHoldConfigurationSettings(configurationSettings);

            // The token is only passed to the fetch; this loop does not check it.
            foreach (var applicability in applicabilities)
            {
                var desktopObject = dictionary.FirstOrDefault(pair => pair.Key.Guid == applicability.ObjectGuid.Value).Value;
                if (applicability.SystemFields.ConflictWithOriginal != ConflictWithOriginal.None)
                {
                    SetConflictWithOriginal(desktopObject);
                }

                if (applicability.SystemFields.DeletedInDesignContext)
                {
                    continue;
                }

                var objectGuid = desktopObject.Guid;
                var newApplicability = applicability.CreateCopy() as IntervalReferenceObject;
                newApplicability.ObjectGuid.Value = objectGuid;
                newApplicability.LinkedObjectID.Value = desktopObject.Id;
                newApplicability.CopyRecordsFrom(applicability);

                applicabilityReference.AddUnsavedApplicability(newApplicability);
            }
        }

        /// <summary>
        /// Substitutes can only be created in a non-main context; with throwOnError false the
        /// method returns false instead of throwing.
        /// </summary>
        private bool ValidateDesignContextForCreateSubstitute(bool throwOnError = true)
        {
            if (IsMain)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.CannotCreateSubstituteInMainContextError);
            }

            return true;
        }

        /// <summary>
        /// Order of checks: null input, every link from this context's ancestry, a reference on the
        /// first link, design-context support, one shared reference, no closed end date. An empty
        /// collection passes the Any checks and is rejected at the reference check.
        /// </summary>
        private bool ValidateHierarchyLinksForSubstitute(
            IEnumerable<ComplexHierarchyLink> hierarchyLinks,
            bool throwOnError = true)
        {
            if (hierarchyLinks == null)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new ArgumentNullException(nameof(hierarchyLinks));
            }

            // IsDescendant accepts the ids of this context's parent chain, and the empty id when
            // this context is not main.
            if (hierarchyLinks.Any(l => IsDescendant(l.SystemFields.DesignContextId) == false))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.HierarchyLinksDoNotBelongToAncestorDesignContext);
            }

            // An empty collection yields null here, so it is reported as an ArgumentNullException
            // naming Reference, or returns false.
            var currentReference = hierarchyLinks.FirstOrDefault()?.Reference;
            if (currentReference == null)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new ArgumentNullException(nameof(ComplexHierarchyLink.Reference));
            }

            if (!currentReference.ParameterGroup.SupportsDesignContexts)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(
                    String.Format(Strings.Messages.ReferenceNotSupportDesignContexts,
                        currentReference.ToString()));
            }

            // Here links are compared with the Reference != operator, while the move validation
            // compares reference Ids.
            if (hierarchyLinks.Any(l => l.Reference != currentReference))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.DifferentReferencesErrorMessage);
            }

            // Example: an EndDate of midnight today or earlier is rejected, while one later today
            // or from tomorrow on is greater than DateTime.Today and passes.
            if (hierarchyLinks.Any(l => l.SystemFields.EndDate <= DateTime.Today))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.CanNotEditLinksWithClosedEndDate);
            }

            return true;
        }

        /// <summary>
        /// Validates links about to be moved between contexts: none may be in the main context (the
        /// empty design context id) or still unsaved, and all must share one reference that
        /// supports design contexts. Empty input fails at the reference check.
        /// </summary>
        private static bool ValidateHierarchyLinksForMoveChanges(
            IReadOnlyCollection<ComplexHierarchyLink> hierarchyLinks,
            bool throwOnError = true)
        {
            if (hierarchyLinks == null)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new ArgumentNullException(nameof(hierarchyLinks));
            }

            // Unlike the substitute checks, the context id is read from the link itself and not
            // from SystemFields.
            if (hierarchyLinks.Any(l => l.DesignContextId == _emptyDesignContextId))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.NomenclatureLinksBelongsToMainContextError);
            }

            if (hierarchyLinks.Any(l => l.IsNew))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.HierarchyLinksAreNewError);
            }

            var currentReference = hierarchyLinks.FirstOrDefault()?.Reference;
            if (currentReference == null)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new ArgumentNullException(nameof(ComplexHierarchyLink.Reference));
            }

            if (!currentReference.ParameterGroup.SupportsDesignContexts)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(
                    String.Format(Strings.Messages.ReferenceNotSupportDesignContexts,
                        currentReference.ToString()));
            }

            // Comparing Ids lets two Reference instances of the same reference pass together.
            if (hierarchyLinks.Any(l => l.Reference.Id != currentReference.Id))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.DifferentReferencesErrorMessage);
            }

            return true;
        }

        /// <summary>
        /// Object counterpart of the link move check. Here the reference and support checks run
        /// before the main-context and unsaved checks, so an empty collection fails at the
        /// reference check before the others run.
        /// </summary>
        private static bool ValidateReferenceObjectsForMoveChanges(
            IReadOnlyCollection<ReferenceObject> referenceObjects,
            bool throwOnError = true)
        {
            if (referenceObjects == null)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new ArgumentNullException(nameof(referenceObjects));
            }

            var currentReference = referenceObjects.FirstOrDefault()?.Reference;
            if (currentReference == null)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new ArgumentNullException(nameof(ComplexHierarchyLink.Reference));
            }

            if (!currentReference.ParameterGroup.SupportsDesignContexts)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(
                    String.Format(Strings.Messages.ReferenceNotSupportDesignContexts,
                        currentReference.ToString()));
            }

            // Objects still carrying the empty design context id belong to the main context and
            // cannot be moved out of it.
            if (referenceObjects.Any(ro => ro.SystemFields.DesignContextId == _emptyDesignContextId))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.ReferenceObjectsBelongsToMainContextError);
            }

            if (referenceObjects.Any(ro => ro.IsNew))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.ReferenceObjectsAreNewError);
            }

            // Objects are compared with the Reference != operator here, not by Id as in the link
            // move check.
            if (referenceObjects.Any(ro => ro.Reference != currentReference))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.DifferentObjectReferencesErrorMessage);
            }

            return true;
        }

        /// <summary>
        /// Checks objects before substitutes are made for them. Order: null, ancestry (relaxed for
        /// Simple hierarchies), recycle bin, reference present, design-context support, one shared
        /// reference, closed end dates.
        /// </summary>
        private bool ValidateReferenceObjectsForCreateSubstitute(
            IEnumerable<ReferenceObject> referenceObjects,
            bool throwOnError = true)
        {
            if (referenceObjects == null)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new ArgumentNullException(nameof(referenceObjects));
            }

            // An object from outside this context's ancestry is rejected only when its reference's
            // hierarchy type is not Simple. Example: such an object in a Simple reference passes;
            // in any other hierarchy type it fails.
            if (referenceObjects.Any(ro => IsDescendant(ro.SystemFields.DesignContextId) == false &&
                                           ro.Reference.ParameterGroup.HierarchyType !=
                                           ReferenceHierarchyType.Simple))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.ReferenceObjectsDoNotBelongToAncestorDesignContext);
            }

            // Objects in the recycle bin cannot get substitutes.
            if (referenceObjects.Any(ro => ro.IsInRecycleBin))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.EditDeletedObjectError);
            }

            // Empty input reaches this point and is reported as a missing Reference, or returns
            // false.
            var currentReference = referenceObjects.FirstOrDefault()?.Reference;
            if (currentReference == null)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new ArgumentNullException(nameof(ReferenceObject.Reference));
            }

            if (!currentReference.ParameterGroup.SupportsDesignContexts)
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(
                    String.Format(Strings.Messages.ReferenceNotSupportDesignContexts,
                        currentReference.ToString()));
            }

            if (referenceObjects.Any(ro => ro.Reference != currentReference))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.DifferentObjectReferencesErrorMessage);
            }

            // The same DateTime.Today boundary as for links: an end date at midnight today or
            // earlier counts as closed.
            if (referenceObjects.Any(o => o.SystemFields.EndDate <= DateTime.Today))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.CanNotEditObjectsWithClosedEndDate);
            }

            return true;
        }

        /// <summary>
        /// Returns true when the id matches the Id of some object up this context's Parent chain,
        /// or when it is the empty id and this context is not main. The chain starts at Parent, so
        /// this context's own Id returns false. Example: with Parent Id 5 and its Parent Id 3, ids
        /// 5 and 3 return true.
        /// </summary>
        private bool IsDescendant(int designContextId)
        {
            if (designContextId == _emptyDesignContextId && IsMain == false)
            {
                return true;
            }

            for (ReferenceObject p = Parent; p != null; p = p.Parent)
            {
                if (p.Id == designContextId)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Collects the distinct non-null structure types of the links and runs
        /// ValidateEditByCurrentUser on each, passing true, so a type shared by many links is
        /// checked once.
        /// </summary>
        private static void ValidateCanEditInStructureType(
            DesignContextObject designContext,
            IEnumerable<ComplexHierarchyLink> links)
        {
            var structureTypes =
                links
                    .Select(l => l.SystemFields.StructureType)
                    .Where(t => t != null)
                    .Distinct();

            foreach (var structureType in structureTypes)
            {
                structureType.ValidateEditByCurrentUser(true);
            }
        }

        /// <summary>
        /// Same as the link overload, for the structure types of reference objects.
        /// </summary>
        private static void ValidateCanEditInStructureType(
            DesignContextObject designContext,
            IEnumerable<ReferenceObject> objects)
        {
            var structureTypes =
                objects
                    .Select(l => l.SystemFields.StructureType)
                    .Where(t => t != null)
                    .Distinct();

            foreach (var structureType in structureTypes)
            {
                structureType.ValidateEditByCurrentUser(true);
            }
        }

        /// <summary>
        /// Rejects a null or empty collection with ArgumentNullException. For a slave reference a
        /// new reference with the same Id is created from the connection; otherwise the first
        /// link's own reference instance is returned.
        /// </summary>
        private static Reference GetReference(IEnumerable<ComplexHierarchyLink> hierarchyLinks)
        {
            if (hierarchyLinks.IsNullOrEmpty())
            {
                throw new ArgumentNullException(nameof(hierarchyLinks));
            }

            var reference = hierarchyLinks.First().Reference;
            if (reference.IsSlave)
            {
                reference = reference.Connection.CreateReference(reference.Id);
            }

            return reference;
        }

        /// <summary>
        /// Returns null for null or empty input only when throwOnError is false. Without
        /// createNewInstance the first object's reference instance is returned as is, even when it
        /// is a slave.
        /// </summary>
        private static Reference GetReference(
            IEnumerable<ReferenceObject> referenceObjects,
            bool createNewInstance = false,
            bool throwOnError = true)
        {
            if (referenceObjects.IsNullOrEmpty())
            {
                if (!throwOnError)
                {
                    return null;
                }

                throw new ArgumentNullException(nameof(referenceObjects));
            }

            var reference = referenceObjects.First().Reference;
            if (createNewInstance)
            {
                // A slave reference that is not linked to any reference is rebuilt from its link
                // group's slave reference info; every other reference is recreated by Id from the
                // connection.
                reference = reference.IsSlave && !reference.LinkInfo.IsAnyReference
                    ? reference.LinkInfo.LinkGroup.SlaveGroup.ReferenceInfo.CreateReference()
                    : reference.Connection.CreateReference(reference.Id);
            }

            return reference;
        }

        /// <summary>
        /// Any conflict value other than None blocks applying the changes; this overload has no
        /// non-throwing mode.
        /// </summary>
        private static void ValidateChangesHaveNoConflictWithOriginal(IEnumerable<ComplexHierarchyLink> changes)
        {
            if (changes.Any(l => l.SystemFields.ConflictWithOriginal != ConflictWithOriginal.None))
            {
                throw new InvalidOperationException(Strings.Messages.CanNotApplyChangesBecauseOfConflictWithOriginal);
            }
        }

        private static void ValidateChangesHaveNoConflictWithOriginal(IEnumerable<ReferenceObject> changes)
        {
            if (changes.Any(l => l.SystemFields.ConflictWithOriginal != ConflictWithOriginal.None))
            {
                throw new InvalidOperationException(Strings.Messages.CanNotApplyChangesBecauseOfConflictWithOriginal);
            }
        }

        /// <summary>
        /// Rejects moving or copying an object whose parent is a substitute in the active design
        /// context unless that parent is moved too. Example: offending objects A and B produce the
        /// list 'A', 'B' in the message.
        /// </summary>
        private static bool ValidateParentsForCopyMove(
            IEnumerable<ReferenceObject> referenceObjects,
            bool throwOnError = true)
        {
            var childrenWithoutParents = FindChildrenWithoutParentsInContext(referenceObjects);
            if (childrenWithoutParents.Any())
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(
                    String.Format(Strings.Messages.ForbiddenMoveChangesMessage,
                        String.Join(", ", childrenWithoutParents.Select(o => $"'{o}'"))));
            }

            return true;
        }

        /// <summary>
        /// The predicate calls Contains on the same sequence for every element, so a lazy sequence
        /// is enumerated again for each item and the cost is quadratic in its length; Contains uses
        /// default equality.
        /// </summary>
        private static ReferenceObject[] FindChildrenWithoutParentsInContext(IEnumerable<ReferenceObject> changes)
        {
            return changes.Where(o =>
            {
                var parent = o.Parent;
                // Objects with no parent, or whose parent is not a substitute in the active
                // context, are never reported.
                return parent != null &&
                       parent.IsSubstituteInActiveDesignContext() &&
                       !changes.Contains(parent);
            }).ToArray();
        }

        /// <summary>
        /// Any lock state other than None fails, including a lock held by the current user;
        /// ValidateLockedByOtherUser below only rejects locks held by other users, with the same
        /// message.
        /// </summary>
        private static bool ValidateLockState(
            IEnumerable<ReferenceObject> referenceObjects,
            bool throwOnError = true)
        {
            if (referenceObjects.Any(o => o.LockState != ReferenceObjectLockState.None))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.CanNotMoveLockedDesignContextChange);
            }

            return true;
        }

        private static bool ValidateLockedByOtherUser(
            IEnumerable<ReferenceObject> referenceObjects,
            bool throwOnError = true)
        {
            if (referenceObjects.Any(o => o.LockState == ReferenceObjectLockState.LockedByOtherUser))
            {
                if (!throwOnError)
                {
                    return false;
                }

                throw new InvalidOperationException(Strings.Messages.CanNotMoveLockedDesignContextChange);
            }

            return true;
        }

        private void ValidateChangesBelongToCurrentContext(IEnumerable<ComplexHierarchyLink> changes)
        {
            // Each change must carry exactly this context's id as returned by
            // GetObjectDesignContextId.
            var designContextId = GetObjectDesignContextId(this);
            if (changes.Any(o => o.SystemFields.DesignContextId != designContextId))
            {
                throw new InvalidOperationException(
                    Strings.Messages.SelectedHierarchyLinksDoesNotBelongToDesignContext);
            }
        }

        private void ValidateChangesBelongToCurrentContext(IEnumerable<ReferenceObject> changes)
        {
            var designContextId = GetObjectDesignContextId(this);
            if (changes.Any(o => o.SystemFields.DesignContextId != designContextId))
            {
                throw new InvalidOperationException(
                    Strings.Messages.SelectedObjectsDoesNotBelongToDesignContext);
            }
        }

        /// <summary>
        /// Moving and copying changes is only allowed into a custom context, so the main context is
        /// rejected.
        /// </summary>
        private void ValidateCopyMoveChangesInCustomContext()
        {
            if (IsMain)
            {
                throw new InvalidOperationException(Strings.Messages.MoveCopyChangesAllowedOnlyToCustomDesignContext);
            }
        }

        /// <summary>
        /// For each pair, the collected children are added to the key object's SaveSet; a null or
        /// empty map does nothing.
        /// </summary>
        private static void AddTreeChildrenToSaveSet(
            Dictionary<ReferenceObject, IReadOnlyCollection<ReferenceObject>> dictionary)
        {
            if (dictionary.IsNullOrEmpty())
            {
                return;
            }

            foreach (var pair in dictionary)
            {
                var reference = pair.Key;
                var children = pair.Value;

                reference.SaveSet.AddRange(children);
            }
        }

        /// <summary>
        /// A reference object is marked Deleted only when it has no parent or its parent is not a
        /// substitute in the active design context. Otherwise only a ComplexHierarchyLink is
        /// marked, and other objects are left unchanged.
        /// </summary>
        private static void SetConflictWithOriginal(DesktopObject desktopObject)
        {
            if (desktopObject is ReferenceObject referenceObject &&
                (referenceObject.Parent == null || !referenceObject.Parent.IsSubstituteInActiveDesignContext()))
            {
                referenceObject.SystemFields.ConflictWithOriginal = ConflictWithOriginal.Deleted;
            }
            else if (desktopObject is ComplexHierarchyLink link)
            {
                link.ConflictWithOriginal = ConflictWithOriginal.Deleted;
            }
        }

        /// <summary>
        /// Loads the originals of substitutes by OriginalId. Design-context filtering is turned off
        /// while loading, and substitutes whose OriginalId equals _emptyOriginalId are skipped. A
        /// Simple hierarchy uses the recursive loader, with children on request; other hierarchy
        /// types use a flat loader.
        /// </summary>
        private static List<ReferenceObject> GetReferenceObjectOriginals(
            ReferenceObject[] substitutes,
            Reference reference,
            bool loadChildren)
        {
            // The caller's settings are copied rather than changed, and the holder restores the
            // reference's previous settings after the load.
            var configurationSettings = new ConfigurationSettings(reference.ConfigurationSettings)
            {
                ApplyDesignContext = false
            };

            using (reference.ChangeAndHoldConfigurationSettings(configurationSettings))
            {
                var parameterGroup = reference.ParameterGroup;
                using (var filter = CreateReferenceObjectFilter(
                           substitutes
                               .Where(o => o.SystemFields.OriginalId != _emptyOriginalId)
                               .Select(o => o.SystemFields.OriginalId),
                           parameterGroup))
                {
                    // The loaders run and their results are copied into a new List while the
                    // settings holder and the filter are still alive; both are disposed after
                    // return.
                    return (parameterGroup.HierarchyType == ReferenceHierarchyType.Simple
                            ? LoadSimpleHierarchy(reference, filter, loadChildren)
                            : LoadList(reference, filter))
                        .ToList();
                }
            }

            // The parameters shadow the outer method's reference and loadChildren, so the local
            // functions use only what is passed to them.
            ReadOnlyCollection<ReferenceObject> LoadSimpleHierarchy(Reference reference, Filter filter, bool loadChildren)
            {
                var recursiveCollection = reference.CreateRecursiveLoader(filter, null);
                recursiveCollection.Load();
                var result = recursiveCollection.GetObjects();
                if (!loadChildren)
                {
                    return result;
                }

                foreach (var ro in result)
                {
                    // Children are loaded one object at a time, each with its own RecursiveLoad
                    // call.
                    ro.Children.RecursiveLoad();
                }

                return result;
            }

            ReadOnlyCollection<ReferenceObject> LoadList(Reference reference, Filter filter)
            {
                var collectionBase = reference.CreateLoader(filter, null);
                collectionBase.Load();
                return collectionBase.GetObjects();
            }
        }
    }
}
