/*
 * Builds applicability records, which are list objects created under an applicability interval
 * object. Each record is filled with the linked reference and object IDs, the project, product and
 * modification found from a products classifier object, action dates, a number or version range,
 * an applicability action and a structure variant, and is then saved with EndChangesAsync. A
 * caller builds an instance with one of the two constructors and then calls
 * CreateApplicabilityRecord for a base or modified applicability object. It can instead call
 * CreateDefaultBaseApplicabilityRecord, which adds a base-variant record spanning every number
 * unless another object for the same item already has such a record active today. The read-only
 * fields set by the constructors are the state the creation methods share, and FillLinkedIds asks
 * the reference catalog for IDs only when the interval object lacks them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.References.Nomenclature.ApplicabilityRecords;
using SelroLia.DOCs.References.StructureVariants;

namespace SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators
{
	using Search = SelroLia.DOCs.Model.Search;
    #region ApplicabilityRecordsCreator
    public class ApplicabilityRecordsCreator
    {
        /// <summary>
        /// Records built through this instance read their range as versions or as numbers depending
        /// on wayToSetApplicability, and a null optionsString is stored as an empty string. The
        /// structure variant stays null and the action keeps its default enum value.
        /// </summary>
        public ApplicabilityRecordsCreator(ServerConnection connection, ProductsClassifierReferenceObject productsClassifierObject,
            ApplicabilitySetMethod wayToSetApplicability, string optionsString, DateTime? startDate, DateTime? endDate)
        {
            _connection = connection;
            _productsClassifierObject = productsClassifierObject;
            _applicabilitySetMethod = wayToSetApplicability;
            _optionsString = optionsString ?? String.Empty;
            _startDate = startDate;
            _endDate = endDate;
        }

        /// <summary>
        /// Supplies the structure variant and action that the modified-object path writes onto each
        /// record. The set method keeps its default enum value, so base records built through this
        /// instance store their range as numbers unless that default is Versions.
        /// </summary>
        public ApplicabilityRecordsCreator(ServerConnection connection, ProductsClassifierReferenceObject productsClassifierObject,
            StructureVariantsReferenceObject structureVariant, ApplicabilityActionType applicabilityAction, DateTime? startDate, DateTime? endDate)
        {
            _connection = connection;
            _productsClassifierObject = productsClassifierObject;
            _structureVariant = structureVariant;
            _applicabilityAction = applicabilityAction;
            _startDate = startDate;
            _endDate = endDate;
        }

        #region Create base applicability record
        /// <summary>
        /// Works only for a ModifiedApplicabilityReferenceObject and returns null for any other
        /// type, or when another object for the same item already has an active base record.
        /// Otherwise it creates a base-variant record covering the full number range.
        /// </summary>
        public async Task<ApplicabilityRecordsReferenceObject> CreateDefaultBaseApplicabilityRecord(IntervalReferenceObject @object, CancellationToken cancellationToken)
        {
            if (!(@object is ModifiedApplicabilityReferenceObject applicabilityObject))
            {
                return null;
            }

            // Loads every applicability object that shares this object's ObjectGuid. The object
            // itself is filtered out below, so only the others decide whether a base record
            // already exists.
            var complexApplicabilityObjects = await applicabilityObject.Reference.Connection.References.ProductsApplicability.GetApplicabilityObjectsAsync(
                new List<Guid>() { applicabilityObject.ObjectGuid.Value }, cancellationToken).ConfigureAwait(false);

            if (ExistBaseApplicabilityRecords(complexApplicabilityObjects.Where(o => o.Id != applicabilityObject.Id)))
            {
                return null;
            }

            // A Change action maps to ChangeBase, and every other action, including the default,
            // maps to IncludeBase.
            var defaultApplicabilityAction = _applicabilityAction == ApplicabilityActionType.Change
                ? ApplicabilityActionType.ChangeBase
                : ApplicabilityActionType.IncludeBase;

            return await CreateDefaultApplicabilityRecord(applicabilityObject, defaultApplicabilityAction, cancellationToken).ConfigureAwait(false);
        }
        #endregion

        #region Create modified applicability record
        /// <summary>
        /// Picks the overload by the runtime type, testing BaseApplicabilityReferenceObject first.
        /// For any other type the method returns a null Task rather than a task with a null result,
        /// so callers must check before awaiting it.
        /// </summary>
        public Task<ApplicabilityRecordsReferenceObject> CreateApplicabilityRecord(
            IntervalReferenceObject applicabilityObject, NumberRange numberRange, CancellationToken cancellationToken)
        {
            return applicabilityObject switch
            {
                BaseApplicabilityReferenceObject baseApplicabilityObject =>
                    CreateApplicabilityRecordCore(baseApplicabilityObject, numberRange, cancellationToken),
                ModifiedApplicabilityReferenceObject modifiedApplicabilityObject =>
                    CreateApplicabilityRecordCore(modifiedApplicabilityObject, numberRange, cancellationToken),
                _ => null,
            };
        }

        /// <summary>
        /// Writes the constructor's action and structure variant, and marks the record as using
        /// number ranges taken from numberRange. numberRange must not be null here because its
        /// bounds are read without a check.
        /// </summary>
        private async Task<ApplicabilityRecordsReferenceObject> CreateApplicabilityRecordCore(ModifiedApplicabilityReferenceObject applicabilityObject,
            NumberRange numberRange, CancellationToken cancellationToken)
        {
            if (applicabilityObject == null)
            {
                return null;
            }

            // Refreshes the products classifier reference before the helpers below walk the
            // classifier object's parent chain.
            await _connection.References.ProductsClassifier.RefreshAsync(cancellationToken).ConfigureAwait(false);

            var newApplicabilityRecord = applicabilityObject.CreateListObject(IntervalReferenceObject.RelationKeys.ApplicabilityRecordsList)
                as ApplicabilityRecordsReferenceObject;
            await FillLinkedIds(applicabilityObject, newApplicabilityRecord, cancellationToken).ConfigureAwait(false);

            // Project and product IDs are 0 when the classifier object is null or has no matching
            // class on itself or any ancestor.
            newApplicabilityRecord.ProjectID.Value = GetProjectID(_productsClassifierObject);
            newApplicabilityRecord.ProductID.Value = GetProductID(_productsClassifierObject);

            newApplicabilityRecord.Modification.Value = CreateModificationString(_productsClassifierObject);
            // _startDate is read with .Value, so it must have been supplied or an
            // InvalidOperationException is thrown. The end date is optional and is left unset when
            // absent.
            newApplicabilityRecord.StartActionDate.Value = _startDate.Value;
            if (_endDate.HasValue)
            {
                newApplicabilityRecord.EndActionDate.Value = _endDate.Value;
            }

            newApplicabilityRecord.ApplicabilityAction = _applicabilityAction;
            newApplicabilityRecord.StructureVariantID.Value = _structureVariant.Id;

            newApplicabilityRecord.ApplicabilityGroup = applicabilityObject.ApplicabilityGroup;

            newApplicabilityRecord.UseNumberRanges.Value = true;
            newApplicabilityRecord.StartNumberOfRange.Value = numberRange.StartNumber;
            newApplicabilityRecord.EndNumberOfRange.Value = numberRange.EndNumber;

            await newApplicabilityRecord.EndChangesAsync(cancellationToken).ConfigureAwait(false);
            return newApplicabilityRecord;
        }

        /// <summary>
        /// Always records IncludeBase against the base structure variant, whatever action the
        /// constructor received. The range goes into the version fields or the number fields
        /// according to _applicabilitySetMethod.
        /// </summary>
        private async Task<ApplicabilityRecordsReferenceObject> CreateApplicabilityRecordCore(BaseApplicabilityReferenceObject applicabilityObject,
             NumberRange numberRange, CancellationToken cancellationToken)
        {
            if (applicabilityObject == null)
            {
                return null;
            }

            await _connection.References.ProductsClassifier.RefreshAsync(cancellationToken).ConfigureAwait(false);

            var newApplicabilityRecord = applicabilityObject.CreateListObject(IntervalReferenceObject.RelationKeys.ApplicabilityRecordsList)
                as ApplicabilityRecordsReferenceObject;
            await FillLinkedIds(applicabilityObject, newApplicabilityRecord, cancellationToken).ConfigureAwait(false);

            newApplicabilityRecord.ProjectID.Value = GetProjectID(_productsClassifierObject);
            newApplicabilityRecord.ProductID.Value = GetProductID(_productsClassifierObject);

            newApplicabilityRecord.Modification.Value = CreateModificationString(_productsClassifierObject);

            // A null range means the record applies to everything. UseNumberRanges is false, and
            // both the version and number spans run from 1 to int.MaxValue.
            newApplicabilityRecord.UseNumberRanges.Value = numberRange != null;
            if (numberRange == null)
            {
                newApplicabilityRecord.StartVersionOfRange.Value = NumberRange.MinNumberValue;
                newApplicabilityRecord.EndVersionOfRange.Value = NumberRange.MaxNumberValue;
                newApplicabilityRecord.StartNumberOfRange.Value = NumberRange.MinNumberValue;
                newApplicabilityRecord.EndNumberOfRange.Value = NumberRange.MaxNumberValue;
            }
            else
            {
                // For example, a range of 3-7 with Versions stores versions 3..7 and numbers 0..0.
                // With any other set method it stores numbers 3..7 and versions 0..0.
                if (_applicabilitySetMethod == ApplicabilitySetMethod.Versions)
                {
                    newApplicabilityRecord.StartVersionOfRange.Value = numberRange.StartNumber;
                    newApplicabilityRecord.EndVersionOfRange.Value = numberRange.EndNumber;
                    newApplicabilityRecord.StartNumberOfRange.Value = 0;
                    newApplicabilityRecord.EndNumberOfRange.Value = 0;
                }
                else
                {
                    newApplicabilityRecord.StartNumberOfRange.Value = numberRange.StartNumber;
                    newApplicabilityRecord.EndNumberOfRange.Value = numberRange.EndNumber;
                    newApplicabilityRecord.StartVersionOfRange.Value = 0;
                    newApplicabilityRecord.EndVersionOfRange.Value = 0;
                }
            }
            newApplicabilityRecord.StartActionDate.Value = _startDate.Value;
            if (_endDate.HasValue)
            {
                newApplicabilityRecord.EndActionDate.Value = _endDate.Value;
            }

            newApplicabilityRecord.ApplicabilityAction = ApplicabilityActionType.IncludeBase;
            // The base variant is read through the applicability object's own connection, while
            // the default-record path reads it through _connection.
            newApplicabilityRecord.StructureVariantID.Value = applicabilityObject.Reference.Connection.References.StructureVariants.BaseStructureVariant.Id;

            newApplicabilityRecord.ApplicabilityGroup = applicabilityObject.ApplicabilityGroup;

            await newApplicabilityRecord.EndChangesAsync(cancellationToken).ConfigureAwait(false);
            return newApplicabilityRecord;
        }
        #endregion

        #region Create default applicability record
        /// <summary>
        /// Unlike the core paths, this does not refresh the classifier and does not set project,
        /// product or modification. It writes only the dates, the full number span 1..int.MaxValue,
        /// the given action, the base structure variant and the group.
        /// </summary>
        private async Task<ApplicabilityRecordsReferenceObject> CreateDefaultApplicabilityRecord(ModifiedApplicabilityReferenceObject applicabilityObject,
            ApplicabilityActionType defaultApplicabilityRecordAction, CancellationToken cancellationToken)
        {
            if (applicabilityObject == null)
            {
                return null;
            }

            var newApplicabilityRecord = applicabilityObject.CreateListObject(IntervalReferenceObject.RelationKeys.ApplicabilityRecordsList)
                as ApplicabilityRecordsReferenceObject;
            await FillLinkedIds(applicabilityObject, newApplicabilityRecord, cancellationToken).ConfigureAwait(false);

            newApplicabilityRecord.StartActionDate.Value = _startDate.Value;
            if (_endDate.HasValue)
            {
                newApplicabilityRecord.EndActionDate.Value = _endDate.Value;
            }

            newApplicabilityRecord.UseNumberRanges.Value = true;
            newApplicabilityRecord.StartNumberOfRange.Value = NumberRange.MinNumberValue;
            newApplicabilityRecord.EndNumberOfRange.Value = NumberRange.MaxNumberValue;

            newApplicabilityRecord.ApplicabilityAction = defaultApplicabilityRecordAction;
            newApplicabilityRecord.StructureVariantID.Value = _connection.References.StructureVariants.BaseStructureVariant.Id;

            newApplicabilityRecord.ApplicabilityGroup = applicabilityObject.ApplicabilityGroup;

            await newApplicabilityRecord.EndChangesAsync(cancellationToken).ConfigureAwait(false);
            return newApplicabilityRecord;
        }
        #endregion

        #region LinkedIds
        /// <summary>
        /// Copies both IDs from the interval object when both are non-zero. If either is zero, both
        /// are recomputed from the reference found by the object's ReferenceGuid.
        /// </summary>
        private static async Task FillLinkedIds(IntervalReferenceObject applicabilityObject,
            ApplicabilityRecordsReferenceObject record, CancellationToken cancellationToken)
        {
            if (applicabilityObject.ReferenceID.Value == 0 || applicabilityObject.LinkedObjectID.Value == 0)
            {
                // If the catalog entry yields no reference, this throws ArgumentNullException and
                // the record is left unfilled.
                var linkedReference = (await applicabilityObject.Reference.Connection.ReferenceCatalog
                    .Find(applicabilityObject.ReferenceGuid.Value).CreateReferenceAsync(cancellationToken).ConfigureAwait(false))
                    ?? throw new ArgumentNullException("linkedReference");
                record.ReferenceID.Value = GetReferenceID(linkedReference, applicabilityObject.ApplicabilityGroup);

                record.LinkedObjectID.Value = await GetLinkedObjectID(linkedReference, applicabilityObject, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                record.LinkedObjectID.Value = applicabilityObject.LinkedObjectID.Value;
                record.ReferenceID.Value = applicabilityObject.ReferenceID.Value;
            }
        }

        /// <summary>
        /// For the HierarchyLink group the ID is the reference's hierarchy parameter-group ID, and
        /// for every other group it is the reference's own ID.
        /// </summary>
        private static int GetReferenceID(Reference linkedReference, ApplicabilityGroupType applicabilityGroup)
        {
            return applicabilityGroup == ApplicabilityGroupType.HierarchyLink
                ? linkedReference.ParameterGroup.HierarchyGroup.Id
                : linkedReference.Id;
        }

        /// <summary>
        /// For the Object group the result is the ID of the object found by ObjectGuid, or 0 if
        /// none is found. For the other groups it is the ID of the first hierarchy link whose Guid
        /// system parameter equals ObjectGuid, or 0 if none is loaded.
        /// </summary>
        private static async Task<int> GetLinkedObjectID(Reference linkedReference, IntervalReferenceObject applicabilityObject, CancellationToken cancellationToken)
        {
            if (applicabilityObject.ApplicabilityGroup == ApplicabilityGroupType.Object)
            {
                var applicabilityObjectReference = await linkedReference.FindAsync(applicabilityObject.ObjectGuid.Value, cancellationToken).ConfigureAwait(false);
                return applicabilityObjectReference == null ? 0 : applicabilityObjectReference.Id;
            }

            var parameterGroup = linkedReference.ParameterGroup;

            var filter = new Search.Filter(parameterGroup);
            var path = new Search.Path.ReferencePath(parameterGroup);

            // The path goes through the hierarchy group to its Guid system parameter, so the
            // filter matches hierarchy links rather than objects.
            path.AddGroup(parameterGroup.HierarchyGroup);
            path.AddParameter(parameterGroup.HierarchyGroup.SystemParameters.Find(Structure.SystemParameterType.Guid));

            filter.Terms.AddTerm(path, Search.ComparisonOperator.Equal, applicabilityObject.ObjectGuid);

            // Uses the NotLoad direction, so only the links matching the filter are loaded and no
            // related objects are followed.
            var loader = await linkedReference.CreateRecursiveLoaderAsync(filter, null, null,
                RelationLoadSettings.RecursiveLoadDirection.NotLoad, true, cancellationToken).ConfigureAwait(false);
            await loader.LoadAsync(cancellationToken).ConfigureAwait(false);

            return loader.GetLoadedHierarchyLinks().FirstOrDefault()?.Id ?? 0;
        }
        #endregion

        /// <summary>
        /// Returns true if any given object has a record for the base structure variant that is
        /// active today. The start must be today or earlier, and the end must be null or strictly
        /// after today.
        /// </summary>
        private bool ExistBaseApplicabilityRecords(IEnumerable<IntervalReferenceObject> applicabilityObjects)
        {
            var baseStructureVariantID = _connection.References.StructureVariants.BaseStructureVariant.Id;
            // For example, a record that started yesterday and ends today does not count, because
            // the end is not after today.
            return applicabilityObjects.Any(o => o.ApplicabilityRecords.Any(r => r.StructureVariantID == baseStructureVariantID &&
                r.StartActionDate <= DateTime.Today && (r.EndActionDate > DateTime.Today || r.EndActionDate.IsNull)));
        }

        private readonly ServerConnection _connection;

        private readonly ProductsClassifierReferenceObject _productsClassifierObject;
        private readonly ApplicabilitySetMethod _applicabilitySetMethod;

        private readonly ApplicabilityActionType _applicabilityAction;
        private readonly StructureVariantsReferenceObject _structureVariant;
        /// <summary>
        /// A null value from the first constructor becomes an empty string; the second constructor
        /// leaves this null.
        /// </summary>
        private readonly string _optionsString;
        private readonly DateTime? _startDate;
        private readonly DateTime? _endDate;
        /// <summary>
        /// Returns the ID of the classifier object itself if its class is a project, otherwise the
        /// nearest ancestor that is a project, otherwise 0. A null object also gives 0.
        /// </summary>
        internal static int GetProjectID(ProductsClassifierReferenceObject productsClassifierObject)
        {
            if (productsClassifierObject == null)
            {
                return 0;
            }

            if (productsClassifierObject.Class.IsProject)
            {
                return productsClassifierObject.Id;
            }

            for (var parent = productsClassifierObject.Parent; parent != null; parent = parent.Parent)
            {
                if (parent.Class.IsProject)
                {
                    return parent.Id;
                }
            }

            return 0;
        }
        /// <summary>
        /// Works like GetProjectID but looks for the nearest product class, starting with the
        /// object itself.
        /// </summary>
        internal static int GetProductID(ProductsClassifierReferenceObject productsClassifierObject)
        {
            if (productsClassifierObject == null)
            {
                return 0;
            }

            if (productsClassifierObject.Class.IsProduct)
            {
                return productsClassifierObject.Id;
            }

            for (var parent = productsClassifierObject.Parent; parent != null; parent = parent.Parent)
            {
                if (parent.Class.IsProduct)
                {
                    return parent.Id;
                }
            }

            return 0;
        }

        /// <summary>
        /// Builds a path of Guids for the object and its ancestors whose class is a product
        /// modification or configuration, ordered from the topmost ancestor down to the object. It
        /// returns an empty string when there are none or the object is null.
        /// </summary>
        internal static string CreateModificationString(ProductsClassifierReferenceObject productsClassifierObject)
        {
            if (productsClassifierObject == null)
            {
                return string.Empty;
            }

            // Ancestors are pushed from nearest to farthest, so popping yields the farthest first.
            // For a modification M above a configuration C (the object), the result is M's Guid,
            // then '/', then C's Guid.
            var reversedList = new Stack<ProductsClassifierReferenceObject>();
            if (productsClassifierObject.Class.IsProductModification || productsClassifierObject.Class.IsProductConfiguration)
            {
                reversedList.Push(productsClassifierObject);
            }

            for (var parent = productsClassifierObject.Parent; parent != null; parent = parent.Parent)
            {
                if (parent.Class.IsProductModification || parent.Class.IsProductConfiguration)
                {
                    reversedList.Push(parent);
                }
            }

            var modificationStringBuilder = new StringBuilder();
            while (reversedList.Count > 0)
            {
                modificationStringBuilder.Append(reversedList.Pop().Guid.ToString() + '/');
            }

            // Removes the trailing separator that the loop adds after the last Guid.
            return modificationStringBuilder.ToString().TrimEnd('/');
        }
    }
    #endregion
}
