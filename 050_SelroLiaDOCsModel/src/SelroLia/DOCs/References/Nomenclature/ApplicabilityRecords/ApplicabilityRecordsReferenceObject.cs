/*
 * Models one applicability record whose fields are reached through the base indexer by the GUID
 * keys in FieldKeys and are wrapped as typed parameters, with two enum-valued fields stored as
 * integers. CreateCopy clones a record into another interval object's applicability-records list.
 * The copy keeps the content fields but takes the linked object and reference IDs from the target,
 * and CreateCopy then ends the edit with EndChanges. Equals and GetHashCode give value equality
 * over the content fields and the reference ID, so records that differ only in LinkedObjectID or
 * in their action dates compare equal.
 */
using System;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.DOCs.References.Nomenclature.ApplicabilityRecords
{
	public class ApplicabilityRecordsReferenceObject : SpecialReferenceObject<ApplicabilityRecordsReference>
	{
		#region Поля

		/// <summary>
		/// Ключи полей для таблиц Product_structure.Applicability_records, Data
		/// </summary>
		public class FieldKeys
		{
			/// <summary>
			/// Linked object key; CreateCopy takes this value from the target interval object, and
			/// Equals and GetHashCode ignore it.
			/// </summary>
			public static readonly Guid LinkedObjectID = new Guid("aacc2fc4-ac99-4d06-bd6c-a76f3256b1f8");
			/// <summary>
			/// Reference key; like LinkedObjectID it is taken from the target in CreateCopy, but
			/// unlike it, it is still part of Equals and GetHashCode.
			/// </summary>
			public static readonly Guid ReferenceID = new Guid("ed965205-2393-46de-84d2-63e6d2a3c873");
			public static readonly Guid ProjectID = new Guid("23f7e59a-bf96-4f02-a3f9-c5bc70f226ab");
			public static readonly Guid ProductID = new Guid("005747c7-7960-4fb3-ad33-b6298b6912a3");
			public static readonly Guid Modification = new Guid("398bfe77-0181-403b-ad5b-6f6ec83cc9c5");
			public static readonly Guid StartVersionOfRange = new Guid("63b1485b-91ec-48b6-ae6a-071aa54402ce");
			public static readonly Guid EndVersionOfRange = new Guid("78db5813-61a4-4512-b61f-db03b3be4587");
			public static readonly Guid StartNumberOfRange = new Guid("dfc0ba12-d4ef-4152-b1c7-6c0a05b6583c");
			public static readonly Guid EndNumberOfRange = new Guid("48e29d9f-2a7e-4167-9c5e-bec18650b7d0");
			/// <summary>
			/// The two action-date keys are copied by CreateCopy but left out of Equals and
			/// GetHashCode, so records that differ only in dates are equal.
			/// </summary>
			public static readonly Guid StartActionDate = new Guid("54149bf2-7713-4b30-bbdd-af82c5805264");
			public static readonly Guid EndActionDate = new Guid("40bd4d7f-2bdb-4f4a-a443-3e3a512917f1");
			public static readonly Guid ApplicabilityAction = new Guid("60f3c931-d91a-413d-8900-f39c101898e2");
			public static readonly Guid StructureVariantID = new Guid("dd593a1a-0c59-4bab-bc12-ba400fbd82d6");
			public static readonly Guid ApplicabilityGroup = new Guid("847b6d4c-24bc-4bc6-afbc-e1033b920683");
			/// <summary>
			/// Boolean flag; GetHashCode mixes a constant 7 into the hash only when it is set.
			/// </summary>
			public static readonly Guid UseNumberRanges = new Guid("b01df0ab-6774-445d-af6e-5bb945c687ca");
		}
		#endregion Поля

		/// <summary>
		/// Creates a new record in the target's ApplicabilityRecordsList relation, copies this
		/// record's content fields into it, points it at the target's linked object and reference,
		/// and ends the edit with EndChanges. The result is cast with as, so it is null if the
		/// created list object is not an ApplicabilityRecordsReferenceObject.
		/// </summary>
		internal ApplicabilityRecordsReferenceObject CreateCopy(IntervalReferenceObject targetApplicabilityObject)
		{
			ApplicabilityRecordsReferenceObject newApplicabilityObject =
				targetApplicabilityObject.CreateListObject(
					IntervalReferenceObject.RelationKeys.ApplicabilityRecordsList) as ApplicabilityRecordsReferenceObject;

			newApplicabilityObject.ProjectID.Value = ProjectID.Value;
			newApplicabilityObject.ProductID.Value = ProductID.Value;
			newApplicabilityObject.Modification.Value = Modification.Value;

			newApplicabilityObject.StartActionDate.Value = StartActionDate.Value;
			// The end date is copied only when the source has one; a source with no end date
			// leaves the new record's end date untouched.
			if (!EndActionDate.IsNull)
				newApplicabilityObject.EndActionDate.Value = EndActionDate.Value;

			newApplicabilityObject.ApplicabilityAction = ApplicabilityAction;

			newApplicabilityObject.StructureVariantID.Value = StructureVariantID;
			newApplicabilityObject.ApplicabilityGroup = ApplicabilityGroup;

			newApplicabilityObject.StartVersionOfRange.Value = StartVersionOfRange.Value;
			newApplicabilityObject.EndVersionOfRange.Value = EndVersionOfRange.Value;

			newApplicabilityObject.StartNumberOfRange.Value = StartNumberOfRange.Value;
			newApplicabilityObject.EndNumberOfRange.Value = EndNumberOfRange.Value;
			newApplicabilityObject.UseNumberRanges.Value = UseNumberRanges.Value;

			newApplicabilityObject.ApplicabilityAction = ApplicabilityAction;

			newApplicabilityObject.StructureVariantID.Value = StructureVariantID.Value;

			// These two IDs come from the target rather than from this record, so the copy belongs
			// to the target's linked object while every other field mirrors the source.
			newApplicabilityObject.LinkedObjectID.Value = targetApplicabilityObject.LinkedObjectID.Value;
			newApplicabilityObject.ReferenceID.Value = targetApplicabilityObject.ReferenceID.Value;

			// Ends the edit of the new object once all fields are set.
			newApplicabilityObject.EndChanges();
			return newApplicabilityObject;
		}
		/// <summary>
		/// Value equality over twelve fields: the reference, project and product IDs, the
		/// modification, the four number and version range bounds, the action, the structure
		/// variant, the group and the number-range flag. LinkedObjectID and both action dates are
		/// not compared. Null or any other type gives false, and the checks stop at the first field
		/// that differs.
		/// </summary>
		public override bool Equals(object obj)
		{
			ApplicabilityRecordsReferenceObject otherApplicabilityObject = obj as ApplicabilityRecordsReferenceObject;
			if (otherApplicabilityObject == null)
				return false;

			if (ReferenceID.Value != otherApplicabilityObject.ReferenceID.Value)
				return false;
			if (ProjectID.Value != otherApplicabilityObject.ProjectID.Value)
				return false;
			if (ProductID.Value != otherApplicabilityObject.ProductID.Value)
				return false;
			if (Modification.Value != otherApplicabilityObject.Modification.Value)
				return false;
			if (StartNumberOfRange.Value != otherApplicabilityObject.StartNumberOfRange.Value)
				return false;
			if (EndNumberOfRange.Value != otherApplicabilityObject.EndNumberOfRange.Value)
				return false;
			if (StartVersionOfRange.Value != otherApplicabilityObject.StartVersionOfRange.Value)
				return false;
			if (EndVersionOfRange.Value != otherApplicabilityObject.EndVersionOfRange.Value)
				return false;
			if (ApplicabilityAction != otherApplicabilityObject.ApplicabilityAction)
				return false;
			if (StructureVariantID.Value != otherApplicabilityObject.StructureVariantID.Value)
				return false;
			if (ApplicabilityGroup != otherApplicabilityObject.ApplicabilityGroup)
				return false;
			if (UseNumberRanges.Value != otherApplicabilityObject.UseNumberRanges.Value)
				return false;
			return true;
		}
		/// <summary>
		/// Starts from 1 and folds each field in as hashCode * 397 ^ fieldHash, skipping a field
		/// whose value is 0 or empty; the action and the group are always mixed in. Every field
		/// used here is also compared by Equals, so equal records hash alike. Example: with every
		/// optional field empty, the flag unset, the action hashing to 2 and the group to 1, the
		/// result is ((1 * 397) ^ 2) * 397 ^ 1 = 399 * 397 ^ 1 = 158402.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = 1;
			if (ReferenceID.Value != 0)
				hashCode = (hashCode * 397) ^ ReferenceID.Value.GetHashCode();
			if (ProjectID.Value != 0)
				hashCode = (hashCode * 397) ^ ProjectID.Value.GetHashCode();
			if (ProductID.Value != 0)
				hashCode = (hashCode * 397) ^ ProductID.Value.GetHashCode();
			// IsNotNullOrEmpty keeps a null modification string from being hashed.
			if (Modification.Value.IsNotNullOrEmpty())
				hashCode = (hashCode * 397) ^ Modification.Value.GetHashCode();
			if (!StartNumberOfRange.IsEmpty)
				hashCode = (hashCode * 397) ^ StartNumberOfRange.Value.GetHashCode();
			if (!EndNumberOfRange.IsEmpty)
				hashCode = (hashCode * 397) ^ EndNumberOfRange.Value.GetHashCode();
			if (!StartVersionOfRange.IsEmpty)
				hashCode = (hashCode * 397) ^ StartVersionOfRange.Value.GetHashCode();
			if (!EndVersionOfRange.IsEmpty)
				hashCode = (hashCode * 397) ^ EndVersionOfRange.Value.GetHashCode();
			hashCode = (hashCode * 397) ^ ApplicabilityAction.GetHashCode();
			if (StructureVariantID.Value != 0)
				hashCode = (hashCode * 397) ^ StructureVariantID.Value.GetHashCode();
			// The flag adds a fixed 7 instead of its own hash, and only when it is true.
			if (UseNumberRanges)
				hashCode = (hashCode * 397) ^ 7;
			hashCode = (hashCode * 397) ^ ApplicabilityGroup.GetHashCode();
			return hashCode;
		}

		#region Конструкторы

		/// <summary>
		/// Internal; records are created by
		/// ApplicabilityRecordsReference.CreateReferenceObjectForClass.
		/// </summary>
		internal ApplicabilityRecordsReferenceObject(ApplicabilityRecordsReference reference) : base(reference)
		{
		}
		#endregion Конструкторы

		#region Связи

		/// <summary>
		/// Casts the base class to ApplicabilityRecordsType; the owning reference builds objects
		/// only for that class.
		/// </summary>
		public ApplicabilityRecordsType Class
		{
			get
			{
				return (ApplicabilityRecordsType)base.Class;
			}
		}
		#endregion Связи

		#region Свойства

		/// <summary>
		/// Each parameter property fetches its field by the FieldKeys GUID through the base indexer
		/// and casts it to the expected parameter type.
		/// </summary>
		public Int32Parameter LinkedObjectID
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.LinkedObjectID];
			}
		}

		public Int32Parameter ReferenceID
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.ReferenceID];
			}
		}

		public Int32Parameter ProjectID
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.ProjectID];
			}
		}

		public Int32Parameter ProductID
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.ProductID];
			}
		}

		public StringParameter Modification
		{
			get
			{
				return (StringParameter)this[FieldKeys.Modification];
			}
		}

		public Int32Parameter StartVersionOfRange
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.StartVersionOfRange];
			}
		}

		public Int32Parameter EndVersionOfRange
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.EndVersionOfRange];
			}
		}

		public Int32Parameter StartNumberOfRange
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.StartNumberOfRange];
			}
		}

		public Int32Parameter EndNumberOfRange
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.EndNumberOfRange];
			}
		}

		public DateTimeParameter StartActionDate
		{
			get
			{
				return (DateTimeParameter)this[FieldKeys.StartActionDate];
			}
		}

		public DateTimeParameter EndActionDate
		{
			get
			{
				return (DateTimeParameter)this[FieldKeys.EndActionDate];
			}
		}

		/// <summary>
		/// Stored as an int: the getter casts the raw Value to the enum and the setter writes the
		/// enum's integer value, so the stored number is not checked against the enum's defined
		/// members.
		/// </summary>
		public ApplicabilityActionType ApplicabilityAction
		{
			get
			{
				return (ApplicabilityActionType)this[FieldKeys.ApplicabilityAction].Value;
			}
			set
			{
				this[FieldKeys.ApplicabilityAction].Value = (int)value;
			}
		}

		public Int32Parameter StructureVariantID
		{
			get
			{
				return (Int32Parameter)this[FieldKeys.StructureVariantID];
			}
		}

		/// <summary>
		/// Uses the same int-backed enum pattern as ApplicabilityAction.
		/// </summary>
		public ApplicabilityGroupType ApplicabilityGroup
		{
			get
			{
				return (ApplicabilityGroupType)this[FieldKeys.ApplicabilityGroup].Value;
			}
			set
			{
				this[FieldKeys.ApplicabilityGroup].Value = (int)value;
			}
		}

		public BooleanParameter UseNumberRanges
		{
			get
			{
				return (BooleanParameter)this[FieldKeys.UseNumberRanges];
			}
		}

		#endregion Свойства
	}
}
