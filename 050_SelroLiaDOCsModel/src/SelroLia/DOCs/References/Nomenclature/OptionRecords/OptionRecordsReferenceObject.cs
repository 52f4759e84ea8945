/*
 * Models one option record, which holds option codes and option value codes as strings, an
 * applicability group stored as an int, and the IDs of the reference and linked object it belongs
 * to. Fields are reached by GUID key through the base indexer. CreateCopy duplicates a record into
 * another interval object's option-records list and retargets its IDs. Equals and GetHashCode
 * define value equality over the codes, the group and the reference ID.
 */
using System;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Nomenclature;

namespace SelroLia.DOCs.References.Nomenclature.OptionRecords
{
	public class OptionRecordsReferenceObject : SpecialReferenceObject<OptionRecordsReference>
	{
		#region Поля

		/// <summary>
		/// Ключи полей для таблиц Product_structure.Option_records, Data
		/// </summary>
		public class FieldKeys
		{
			public static readonly Guid LinkedObjectID = new Guid("485a3d53-d4eb-468e-8a06-4a5a03e1471a");
			public static readonly Guid ReferenceID = new Guid("0cd50647-c414-4cd1-9cc7-6a33574217d4");
			public static readonly Guid ApplicabilityGroup = new Guid("39edce41-e796-4a37-8e1c-2b4ff81ae40b");
			public static readonly Guid OptionCodes = new Guid("9547b10c-673c-4e58-8276-0bc2499536a5");
			public static readonly Guid OptionValueCodes = new Guid("8e88290f-4417-4cfa-8b16-c89555fdf204");
		}
		#endregion Поля

		/// <summary>
		/// Creates a new list object in the target's OptionRecordsList relation and copies the
		/// codes and the group from this record. ReferenceID and LinkedObjectID come from the
		/// target, and EndChanges then ends the edit.
		/// </summary>
		internal OptionRecordsReferenceObject CreateCopy(IntervalReferenceObject targetApplicabilityObject)
		{
			OptionRecordsReferenceObject newApplicabilityObject =
				targetApplicabilityObject.CreateListObject(IntervalReferenceObject.RelationKeys.OptionRecordsList) as OptionRecordsReferenceObject;

			newApplicabilityObject.OptionCodes.Value = OptionCodes.Value;
			newApplicabilityObject.OptionValueCodes.Value = OptionValueCodes.Value;
			newApplicabilityObject.ApplicabilityGroup = ApplicabilityGroup;
			newApplicabilityObject.ReferenceID.Value = targetApplicabilityObject.ReferenceID.Value;
			newApplicabilityObject.LinkedObjectID.Value = targetApplicabilityObject.LinkedObjectID.Value;

			newApplicabilityObject.EndChanges();
			return newApplicabilityObject;
		}
		/// <summary>
		/// Compares option codes, option value codes, group and ReferenceID. LinkedObjectID is not
		/// compared, so records of one reference attached to different linked objects are equal;
		/// null or any other type gives false.
		/// </summary>
		public override bool Equals(object obj)
		{
			OptionRecordsReferenceObject otherOptionApplicabilityObject = obj as OptionRecordsReferenceObject;
			if (otherOptionApplicabilityObject == null)
				return false;

			if (OptionCodes.Value != otherOptionApplicabilityObject.OptionCodes.Value)
				return false;
			if (OptionValueCodes.Value != otherOptionApplicabilityObject.OptionValueCodes.Value)
				return false;
			if (ApplicabilityGroup != otherOptionApplicabilityObject.ApplicabilityGroup)
				return false;
			if (ReferenceID.Value != otherOptionApplicabilityObject.ReferenceID.Value)
				return false;
			return true;
		}
		/// <summary>
		/// Folds fields in as hashCode * 397 ^ fieldHash starting from 1, skipping a zero reference
		/// ID and null or empty code strings, and always mixing in the group. Every field used is
		/// compared by Equals, so equal records hash alike. Example: with reference ID 0, both code
		/// strings empty and the group hashing to 3, the result is 397 ^ 3 = 398.
		/// </summary>
		public override int GetHashCode()
		{
			int hashCode = 1;
			if (ReferenceID.Value != 0)
				hashCode = (hashCode * 397) ^ ReferenceID.Value.GetHashCode();
			if (OptionCodes.Value.IsNotNullOrEmpty())
				hashCode = (hashCode * 397) ^ OptionCodes.Value.GetHashCode();
			if (OptionValueCodes.Value.IsNotNullOrEmpty())
				hashCode = (hashCode * 397) ^ OptionValueCodes.Value.GetHashCode();
			hashCode = (hashCode * 397) ^ ApplicabilityGroup.GetHashCode();
			return hashCode;
		}

		#region Конструкторы

		internal OptionRecordsReferenceObject(OptionRecordsReference reference)
			: base(reference)
		{
		}
		#endregion Конструкторы

		#region Связи

		public OptionRecordsType Class
		{
			get
			{
				return (OptionRecordsType)base.Class;
			}
		}
		#endregion Связи

		#region Свойства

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

		/// <summary>
		/// Int-backed enum: the getter casts the stored value and the setter writes its integer.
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

		public StringParameter OptionCodes
		{
			get
			{
				return (StringParameter)this[FieldKeys.OptionCodes];
			}
		}
		public StringParameter OptionValueCodes
		{
			get
			{
				return (StringParameter)this[FieldKeys.OptionValueCodes];
			}
		}

		#endregion Свойства
	}
}
