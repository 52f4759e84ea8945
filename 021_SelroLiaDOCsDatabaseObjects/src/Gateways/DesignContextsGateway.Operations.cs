/*
 * Supports design-context operations on reference objects: it checks that requested change ids
 * were loaded, queries which design contexts and applicability objects are touched by changed
 * applicability rows, and builds the copied, moved and applied substitute events. Design contexts
 * are compared through a small integer wrapper whose zero value serves as the empty id. Mutable
 * operation records carry source, target and original ids between steps. Helpers pull Guid links
 * out of object parameters and reject objects that a client view still holds.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.DesignContexts.Events;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;
using SelroLia.DOCs.DatabaseObjects.Gateways.Reference;
using SelroLia.DOCs.Resources;
using SelroLia.DOCs.ServerResources;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
    public partial class DesignContextsGateway : Gateway
    {
        /// <summary>
        /// Builds a set of the loaded change ids and collects every requested id missing from it;
        /// only the first missing id is reported. For example, loaded ids {3, 5} and requested {3,
        /// 4, 7} throw ObjectNotFound for 4, while an empty request returns at once.
        /// </summary>
        private void ValidateChangesExist(ReferenceDataObjectCollection changes, IEnumerable<int> changeIds)
        {
            var existingChanges = changes.Select(c => c.Key.Id).ToHashSet();
            var notFoundChanges = changeIds.Where(c => !existingChanges.Contains(c)).ToArray();
            if (notFoundChanges.IsEmpty())
            {
                return;
            }

            var invalidChangeId = notFoundChanges[0];
            var entityName = ReferenceGroup.Caption;
            throw Fault.Build<string[]>(FaultType.ObjectNotFound, $"'{entityName}':'{invalidChangeId}'", new[] { entityName, invalidChangeId.ToString() });
        }

        /// <summary>
        /// Operator strings are resolved once per type rather than on every query.
        /// </summary>
        private static readonly string _equal = OperationType.Equal.GetOperation();
        private static readonly string _greaterThan = OperationType.GreaterThan.GetOperation();

        /// <summary>
        /// Equality and hash code both use only Value, so wrappers with the same integer match in
        /// sets and dictionaries. Empty, the parameterless constructor and default all give Value
        /// 0.
        /// </summary>
        private readonly struct ObjectDesignContextId : IEquatable<ObjectDesignContextId>
        {
            private const int _emptyObjectDesignContextId = 0;

            public static ObjectDesignContextId NewId(int value) => new ObjectDesignContextId(value);

            public static readonly ObjectDesignContextId Empty = new ObjectDesignContextId();

            public ObjectDesignContextId()
            {
                Value = _emptyObjectDesignContextId;
            }

            public ObjectDesignContextId(int value)
            {
                Value = value;
            }

            public int Value { get; }

            public bool Equals(ObjectDesignContextId other) => Value == other.Value;

            public override bool Equals(object obj)
            {
                return obj is ObjectDesignContextId id && Equals(id);
            }

            public override int GetHashCode() => Value;

            public static bool operator ==(ObjectDesignContextId left, ObjectDesignContextId right) => left.Equals(right);

            public static bool operator !=(ObjectDesignContextId left, ObjectDesignContextId right) => !left.Equals(right);
        }

        /// <summary>
        /// Pairs a row id with its design context, wrapped so it can be matched against
        /// ObjectDesignContextId collections.
        /// </summary>
        private sealed class Change
        {
            public Change(int id, int designContext)
            {
                Id = id;
                DesignContext = new ObjectDesignContextId(designContext);
            }

            public int Id { get; }
            public ObjectDesignContextId DesignContext { get; }

            /// <summary>
            /// Kind of change the row is; rows read by id and design context carry none.
            /// </summary>
            public ChangeType ChangeTypes { get; set; }
        }

        private static readonly Guid _categoriesLink = new Guid("707efe0e-5884-49b1-b9dc-37f1ec42175a");

        public static readonly Guid DefaultContextGuid = new Guid("7e7308d6-6d66-4eef-bef5-a1ebc8b4b247");

        private sealed class ReferenceDataObjectDictionary : Dictionary<int, ReferenceDataObject>
        {
        }

        /// <summary>
        /// Plain mutable holder for the ids and flags of one copy or move; nothing here checks that
        /// the values agree.
        /// </summary>
        private sealed class CopyMoveOperation
        {
            public CopyMoveOperationType Type { get; set; }
            public int Source { get; set; }
            public int Target { get; set; }
            public int TargetOriginal { get; set; }
            public int SourceHierarchyOriginal { get; set; }
            public bool InsertIntoTargetSubstituteHierarchy { get; set; }
            public bool PrependToSourceSubstituteHierarchy { get; set; }
            public int SourceCopy { get; set; }
        }

        /// <summary>
        /// Keeps input order and drops changes whose context is not listed, so an empty context
        /// collection yields an empty list. Lookup cost follows the collection type: constant for a
        /// HashSet, linear for a List.
        /// </summary>
        private static List<Change> FilterChangesByContexts(IEnumerable<Change> substitutesHierarchy, ICollection<ObjectDesignContextId> designContexts)
        {
            return substitutesHierarchy.Where(c => designContexts.Contains(c.DesignContext)).ToList();
        }

        /// <summary>
        /// Only Copy produces a copied event; every other operation type is reported as a move.
        /// Both kinds carry the same four ids from the new substitute and its source.
        /// </summary>
        private static DesignContextEvent CreateEvent(CopyMoveOperation operation, ReferenceDataObject substitute, ReferenceDataObject sourceSubstitute)
        {
            if (operation.Type == CopyMoveOperationType.Copy)
            {
                return new SubstituteCopiedDesignContextEvent
                {
                    SubstituteId = substitute.Key.Id,
                    DesignContextId = substitute.DesignContextId,
                    SourceSubstituteId = sourceSubstitute.Key.Id,
                    SourceDesignContextId = sourceSubstitute.DesignContextId,
                };
            }

            return new SubstituteMovedDesignContextEvent
            {
                SubstituteId = substitute.Key.Id,
                DesignContextId = substitute.DesignContextId,
                SourceSubstituteId = sourceSubstitute.Key.Id,
                SourceDesignContextId = sourceSubstitute.DesignContextId,
            };
        }

        /// <summary>
        /// Column order in the reader must match AddField order: index 0 is the design context and
        /// index 1 is the applicability object Guid. Distinct removes repeated pairs, and rows
        /// whose Guid is empty are filtered out by the query.
        /// </summary>
        private static List<(ObjectDesignContextId DesignContextId, Guid ApplicabilityObjectGuid)> GetAffectedDesignContexts(
            IEnumerable<int> changedApplicability, ApplicabilityGateway applicabilityGateway, DatabaseGateway database)
        {
            var select = SelectQueryBuilder.Create(applicabilityGateway.ApplicabilityGroup, database)
                .Distinct()
                .AddField(SystemFields.DesignContext)
                .AddField(applicabilityGateway.ApplicabilityObjectGuidParameter)
                .WithOneOfTerm(SystemFields.Id, changedApplicability)
                .WithTerm(applicabilityGateway.ApplicabilityObjectGuidParameter, OperationType.NotEqual, database.Escape(Guid.Empty));

            return select.ReadAll(r => (new ObjectDesignContextId(r.GetInt32(0)), r.GetGuid(1))).ToList();
        }

        /// <summary>
        /// Any non-default ClientViewId counts as a lock and raises LockReferenceObjectError.
        /// </summary>
        internal static void CheckLock(ReferenceDataObject @object)
        {
            if (@object.ClientViewId != default)
            {
                throw Fault.Build(FaultType.LockReferenceObjectError);
            }
        }

        /// <summary>
        /// Copies only the substitute id and its design context; no source ids are carried.
        /// </summary>
        internal static SubstituteAppliedDesignContextEvent ToEvent(ReferenceDataObject change)
        {
            return new SubstituteAppliedDesignContextEvent
            {
                SubstituteId = change.Key.Id,
                DesignContextId = change.DesignContextId,
            };
        }

        /// <summary>
        /// Deferred sequence: the changes are read only when the result is enumerated. Changes
        /// without the parameter or with an empty link are dropped, and each Guid appears once.
        /// </summary>
        internal static IEnumerable<Guid> GetObjects(ReferenceDataObjectCollection changes, ParameterInfo objectParameter)
        {
            var objectParameterId = objectParameter.Key.Id;
            return changes.Select(c => GetGuidParameter(c, objectParameterId)).Where(o => o != Guid.Empty).Distinct();
        }

        /// <summary>
        /// Takes the first parameter with the given id. A missing parameter, a null value or a
        /// value that is not a Guid all give Guid.Empty, so callers test for Empty instead of null.
        /// </summary>
        internal static Guid GetGuidParameter(ReferenceDataObject obj, int parameterId)
        {
            return obj.Parameters.Find(p => p.ParameterId == parameterId)?.Value is Guid link ? link : Guid.Empty;
        }

        /// <summary>
        /// Mutable holder for the source, target and original target ids of one apply step.
        /// </summary>
        private sealed class ApplyOperation
        {
            public int Source { get; set; }
            public int Target { get; set; }
            public int TargetOriginal { get; set; }
        }
    }
}
