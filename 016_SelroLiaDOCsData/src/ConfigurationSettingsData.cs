/*
 * Describes a product configuration and gives it value equality. The configuration holds a product
 * id, an ordered list of option ids, version and design numbers, a series Guid and a serial
 * number. Equals checks the fields in turn and stops at the first difference. GetHashCode mixes in
 * only non-default fields, so equal instances always hash alike.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ConfigurationSettingsData
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int ProductId { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual List<int> OptionsSet { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual int ProductVersionNumber { get; set; }

		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual int ProductDesignNumber { get; set; }

		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual Guid SeriesGuid { get; set; }

		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual string SerialNumber { get; set; }

		public override bool Equals(object obj)
		{
			var other = obj as ConfigurationSettingsData;
			if (other == null)
				return false;

			if (ProductId != other.ProductId)
				return false;

			// The lists match when they are the same reference, which includes both being null, or
			// when both are non-null with the same items in the same order; [1,2] differs from
			// [2,1], and null differs from an empty list.
			if (!(OptionsSet == other.OptionsSet
				|| OptionsSet != null && other.OptionsSet != null && Enumerable.SequenceEqual(OptionsSet, other.OptionsSet)))
				return false;

			if (ProductVersionNumber != other.ProductVersionNumber)
				return false;

			if (ProductDesignNumber != other.ProductDesignNumber)
				return false;

			if (SeriesGuid != other.SeriesGuid)
				return false;

			// String inequality here compares content, not references.
			if (SerialNumber != other.SerialNumber)
				return false;

			return true;
		}

		public override int GetHashCode()
		{
			// Each non-default field is folded in as hash * 397 ^ fieldHash, and zero fields are
			// skipped; e.g. ProductId 5 alone gives 1 * 397 ^ 5 = 392.
			var hashCode = 1;
			if (ProductId != 0)
				hashCode = hashCode * 397 ^ ProductId.GetHashCode();
			if (OptionsSet?.Count > 0)
			{
				foreach (var option in OptionsSet)
				{
					hashCode = hashCode * 397 ^ option.GetHashCode();
				}
			}
			if (ProductVersionNumber != 0)
				hashCode = hashCode * 397 ^ ProductVersionNumber.GetHashCode();
			if (ProductDesignNumber != 0)
				hashCode = hashCode * 397 ^ ProductDesignNumber.GetHashCode();
			if (SeriesGuid != Guid.Empty)
				hashCode = hashCode * 397 ^ SeriesGuid.GetHashCode();
			if (!string.IsNullOrEmpty(SerialNumber))
				hashCode = hashCode * 397 ^ SerialNumber.GetHashCode();
			return hashCode;
		}
	}
}
