/*
 * Models an applicability object whose behaviour comes from two linked lists of child records:
 * applicability records and option records. Most derived properties look only at the first
 * applicability record to find the classifier object, set method, structure variant and action,
 * while the range properties read every record. The applicability record list is cached, and the
 * cache is dropped when changes are applied or the object is reloaded. CopyRecordsFrom opens
 * changes if needed, copies the name and dates, and then replaces both record lists with copies
 * made for this object. Applying changes regenerates the name and description, and ValidateSaving
 * rejects inconsistent records and dates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References.Links;
using SelroLia.DOCs.Model.References.Nomenclature.ProductsApplicability.Creators;
using SelroLia.DOCs.References.Nomenclature.ApplicabilityRecords;
using SelroLia.DOCs.References.Nomenclature.OptionRecords;
using SelroLia.DOCs.References.StructureVariants;
using SelroLia.DOCs.Resources.Strings;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.References.Nomenclature
{
	public abstract class IntervalReferenceObject : SpecialReferenceObject<ProductsApplicabilityReference>
	{
		/// <summary>
		/// Guids identifying the parameters that the properties below read through the object's
		/// indexer.
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid Name = new Guid("0eca6409-3b99-4e8f-8188-6aaed073e37f");
			public static readonly Guid StartProductGuid = new Guid("d12a6e92-8cc7-4fed-a0e6-b370d9472b3d");
			public static readonly Guid EndProductGuid = new Guid("a7f06fc0-39e2-4f81-ad9f-814666abd876");
			public static readonly Guid Conditions = new Guid("026f4897-2b7e-40d3-be72-8d359c28548f");
			public static readonly Guid ObjectGuid = new Guid("1f3dd480-a241-476a-ba99-63d51f776b7b");
			public static readonly Guid ReferenceGuid = new Guid("397223a2-a5eb-4116-9b72-4fd9ac9387ab");
			public static readonly Guid ApplicabilityGroup = new Guid("af8ed939-325e-4db1-8012-8017e0f5bdd3");
			public static readonly Guid LinkedObjectID = new Guid("60e6d87c-9b7f-4cea-91c6-fc479cdc6ec4");
			public static readonly Guid ReferenceID = new Guid("07663f2d-1f4d-4c3b-9b38-a7576cf9f5a5");
			public static readonly Guid Description = new Guid("63fb0f67-3462-452e-8ed8-98d8316ae768");
		}

		/// <summary>
		/// Guids selecting the one-to-many link tables that hold the two kinds of child records.
		/// </summary>
		public class RelationKeys
		{
			public static readonly Guid ApplicabilityRecordsList = new Guid("3af3cf64-4394-4517-ab0d-3beea88474af");
			public static readonly Guid OptionRecordsList = new Guid("86b2539a-3c08-44c4-9a19-97dbaf44d291");
		}

		/// <summary>
		/// Null means not yet loaded. It is reset in OnApplyingChanges and OnReloadObject so that
		/// the next read rebuilds it from the link table.
		/// </summary>
		private List<ApplicabilityRecordsReferenceObject> _applicabilityRecords;

		internal IntervalReferenceObject(ProductsApplicabilityReference reference)
			: base(reference)
		{
		}
		
		public ProductsApplicabilityType Class => (ProductsApplicabilityType)base.Class;

		public StringParameter Name => (StringParameter)this[FieldKeys.Name];

		public GuidParameter ObjectGuid => (GuidParameter)this[FieldKeys.ObjectGuid];

		public GuidParameter ReferenceGuid => (GuidParameter)this[FieldKeys.ReferenceGuid];

		public Int32Parameter LinkedObjectID => (Int32Parameter)this[FieldKeys.LinkedObjectID];

		public Int32Parameter ReferenceID => (Int32Parameter)this[FieldKeys.ReferenceID];

		public StringParameter Description => (StringParameter)this[FieldKeys.Description];

		public ApplicabilityGroupType ApplicabilityGroup
		{
			// The value is stored as an Int32 and cast to and from the enum on each access.
			get => (ApplicabilityGroupType)this[FieldKeys.ApplicabilityGroup].Value;

			set => this[FieldKeys.ApplicabilityGroup].Value = (Int32)value;
		}

		public StringParameter Conditions => (StringParameter)this[FieldKeys.Conditions];

		private OneToManyTable ApplicabilityRecordsObjectList => Links.ToMany[RelationKeys.ApplicabilityRecordsList] as OneToManyTable;

		internal OneToManyTable OptionRecordsObjectList => Links.ToMany[RelationKeys.OptionRecordsList] as OneToManyTable;

		/// <summary>
		/// Unlike ApplicabilityRecords, this is not cached, so each access builds a new list and
		/// edits to that list do not reach the link table.
		/// </summary>
		public List<OptionRecordsReferenceObject> OptionRecords => OptionRecordsObjectList.Objects.OfType<OptionRecordsReferenceObject>().ToList();

		public List<ApplicabilityRecordsReferenceObject> ApplicabilityRecords
		{
			get
			{
				if (_applicabilityRecords == null)
				{
					// Only objects of the applicability record type are kept, and later reads
					// reuse this list until the cache is reset.
					_applicabilityRecords = ApplicabilityRecordsObjectList.Objects.OfType<ApplicabilityRecordsReferenceObject>().ToList();
				}

				return _applicabilityRecords;
			}
		}
		
		public ProductsClassifierReferenceObject ProductsClassifierObject
		{
			get
			{
				if (ApplicabilityRecords.IsEmpty())
				{ 
					return null;
				}
				
				// Only the first record is consulted. The lookup tries the Modification path
				// first, then ProductID when it is positive, and finally ProjectID.
				var record = ApplicabilityRecords.First();
				var productsClassifierReference = Reference.Connection.References.ProductsClassifier;

				if (!record.Modification.IsEmpty)
				{
					// Only the last '/'-separated segment is parsed as a Guid. For example,
					// "a/b/c" looks up "c".
					var lastVersionGuid = record.Modification.Value.Split('/').Last().GetGuid();
					return productsClassifierReference.Find(lastVersionGuid);
				}

				if (record.ProductID > 0)
				{
					return productsClassifierReference.Find(record.ProductID);
				}

				return productsClassifierReference.Find(record.ProjectID);
			}
		}

		public ApplicabilitySetMethod ApplicabilitySetMethod
		{
			get
			{
				if (ApplicabilityRecords.IsEmpty())
				{
					return ApplicabilitySetMethod.Products;
				}

				var record = ApplicabilityRecords.First();
				// A start number of zero or less marks version-based applicability. An empty
				// record list falls back to Products above.
				if (record.StartNumberOfRange <= 0)
				{
					return ApplicabilitySetMethod.Versions;
				}

				return ApplicabilitySetMethod.Products;
			}
		}

		public List<NumberRange> ModificationVersionRanges
		{
			get
			{
				if (ApplicabilityRecords.IsEmpty() || ApplicabilitySetMethod != ApplicabilitySetMethod.Versions)
				{ 
					// Returns a new empty list rather than null, both when there are no records
					// and when records are number based.
					return new List<NumberRange>();
				}

				var ranges = new List<NumberRange>(ApplicabilityRecords.Count());

				foreach (var record in ApplicabilityRecords)
				{
					ranges.Add(new NumberRange(record.StartVersionOfRange, record.EndVersionOfRange));
				}

				return ranges;
			}
		}

		public List<NumberRange> ProductNumberRanges
		{
			get
			{
				if (ApplicabilityRecords.IsEmpty() || ApplicabilitySetMethod != ApplicabilitySetMethod.Products)
				{ 
					return new List<NumberRange>();
				}

				var ranges = new List<NumberRange>(ApplicabilityRecords.Count());

				foreach (var record in ApplicabilityRecords)
				{
					// A record with variant 1 is skipped only when some other record has a
					// different variant. For variants {1, 2, 1}, only the variant-2 range is
					// returned; for {1, 1}, both ranges are kept.
					if (record.StructureVariantID == 1 && ApplicabilityRecords.Any(r => r.StructureVariantID != 1))
                    {
						continue;
                    }

					ranges.Add(new NumberRange(record.StartNumberOfRange, record.EndNumberOfRange));
				}

				return ranges;
			}
		}

		public StructureVariantsReferenceObject StructureVariantObject
		{
			get
			{
				if (ApplicabilityRecords.IsEmpty())
				{
					return null;
				}

				return Reference.Connection.References.StructureVariants.Find(ApplicabilityRecords.First().StructureVariantID);
			}
		}

		public ApplicabilityActionType ApplicabilityAction
		{
			get
			{
				if (ApplicabilityRecords.IsEmpty())
				{
					// With no records, the action depends on whether the object's class is a
					// modified applicability.
					if (!Class.IsModifiedApplicability)
					{
						return ApplicabilityActionType.ObjectApplicability;
					}

					return ApplicabilityActionType.ObjectRemoval;
				}

				return ApplicabilityRecords.First().ApplicabilityAction;
			}
		}

		/// <summary>
		/// Empty string when there are no conditions; otherwise the formatter turns the condition
		/// string into readable text using the connection.
		/// </summary>
		public string OptionsDescription => !Conditions.IsEmpty
			? ApplicabilityFormatter.GetProductOptionsFilterString(Conditions.Value, Reference.Connection)
			: String.Empty;

		/// <summary>
		/// False when there are no records; otherwise the first record's flag decides.
		/// </summary>
		public bool UseNumberRanges => !ApplicabilityRecords.IsEmpty() && ApplicabilityRecords.First().UseNumberRanges.Value;

		public void SetApplicabilityRecords(List<ReferenceObject> records)
		{
			// Existing entries are removed before the new set is attached, so the table ends up
			// holding only the given records.
			RemoveAllFromObjectList(ApplicabilityRecordsObjectList);
			ApplicabilityRecordsObjectList.SetObjects(records);
		}

		public void SetOptionRecords(List<ReferenceObject> records)
		{
            RemoveAllFromObjectList(OptionRecordsObjectList);
            OptionRecordsObjectList.SetObjects(records);
		}

		public void CopyRecordsFrom(IntervalReferenceObject other)
		{
			if (other == null)
			{
				throw new ArgumentNullException(nameof(other));
			}

			// If the object is not already being edited, changes are started and both lists are
			// reloaded, so the copy starts from stored state. An object that is already changing
			// keeps its current unsaved lists.
			if (!Changing)
			{
				BeginChanges(true);
				ApplicabilityRecordsObjectList.Objects.Reload();
				OptionRecordsObjectList.Objects.Reload();
			}

			Name.Value = other.Name.Value;
			SystemFields.StartDate = other.SystemFields.StartDate;
			SystemFields.EndDate = other.SystemFields.EndDate;
		
			// Records are created through CreateCopy(current), so the copies belong to this
			// object. The Set methods then replace the existing lists.
			CopyApplicabilityRecords(this, other);
			CopyOptionRecords(this, other);
		}

		protected override void OnSave(Boolean isAdded)
		{
			base.OnSave(isAdded);
			// Runs after the base save has completed, passing this object to the reference's
			// RemoveUnsavedApplicability.
			Reference.RemoveUnsavedApplicability(this);
		}

		protected override Boolean OnApplyingChanges(Boolean endChanges)
		{
			// The cache is cleared first, so anything that reads ApplicabilityRecords while the
			// name and description are generated rebuilds the list from the link table.
			_applicabilityRecords = null;

			Name.Value = ApplicabilityFormatter.GenerateName(this);
			Description.Value = ApplicabilityFormatter.GenerateDescription(this);

			return base.OnApplyingChanges(endChanges);
		}

		protected override void OnReloadObject(bool throwOnError, bool lockObject)
		{
			_applicabilityRecords = null;
			base.OnReloadObject(throwOnError, lockObject);
		}

		protected override String ToStringBase()
		{
			// Relies on StringParameter converting to string.
			return Name;
		}

		protected override void ValidateSaving()
		{
			base.ValidateSaving();

			// Rejects an object whose target reference Guid equals the Guid of this reference's
			// own parameter group.
			if (ReferenceGuid.Value == Reference.ParameterGroup.Guid)
			{
				throw new InvalidOperationException(Strings.Messages.CannotSetApplicabilityToApplicabilityObjectsError);
			}
			
			// Every record must name a structure variant; zero is rejected.
			if (ApplicabilityRecords.Any(r => r.StructureVariantID == 0))
			{
				throw new InvalidOperationException(Strings.Messages.EmptyStructureVariantError);
			}

			// Range checks apply only to records with a nonzero ProjectID, and only to the range
			// kind that matches the current set method.
			if (ApplicabilityRecords.Any(r => r.ProjectID != 0 && ApplicabilitySetMethod == ApplicabilitySetMethod.Products && !NumberRange.Validate(r.StartNumberOfRange, r.EndNumberOfRange)))
			{
				throw new InvalidOperationException(Strings.Messages.InvalidProductNumberFormatError);
			}

			if (ApplicabilityRecords.Any(r => r.ProjectID != 0 && ApplicabilitySetMethod == ApplicabilitySetMethod.Versions && !NumberRange.Validate(r.StartVersionOfRange, r.EndVersionOfRange)))
			{
				throw new InvalidOperationException(Strings.Messages.InvalidVersionNumberFormatError);
			}

			// A null end date is accepted; otherwise the end date must not come before the start
			// date.
			if (SystemFields.EndDate != null && SystemFields.EndDate < SystemFields.StartDate)
			{
				throw new InvalidOperationException(Strings.Messages.EndDateMustBeLaterOrSameThanStartDate);
			}
		}
		
		/// <summary>
		/// A null table is ignored.
		/// </summary>
		private static void RemoveAllFromObjectList(OneToManyTable objectList)
		{
			if (objectList == null) 
			{ 
				return; 
			}

			// Each filter result is copied with ToList before the loop, so the table is not
			// changed while it is being enumerated. Edits are cancelled first, and then objects
			// not being edited are deleted.
			foreach (var intervalReferenceObject in objectList.Where(o => o.Changing).ToList())
			{
				intervalReferenceObject.CancelChanges();
			}

			foreach (var intervalReferenceObject in objectList.Where(o => !o.Changing).ToList())
			{
				objectList.DeleteObject(intervalReferenceObject);
			}
		}

		private static void CopyApplicabilityRecords(IntervalReferenceObject current, IntervalReferenceObject other)
		{
			List<ReferenceObject> copiedRecords = new List<ReferenceObject>();

			foreach (var record in other.ApplicabilityRecords)
			{
				copiedRecords.Add(record.CreateCopy(current));
			}

			current.SetApplicabilityRecords(copiedRecords);
		}

		private static void CopyOptionRecords(IntervalReferenceObject current, IntervalReferenceObject other)
		{
			List<ReferenceObject> copiedRecords = new List<ReferenceObject>();

			foreach (var record in other.OptionRecords)
			{
				copiedRecords.Add(record.CreateCopy(current));
			}

			current.SetOptionRecords(copiedRecords);
		}
	}
}
