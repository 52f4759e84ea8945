/*
 * Wraps an array of strings as a data-contract object; Create returns null for a null array, and
 * the accessors share the Value property.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.Serialization;
	using System.Xml.Serialization;
	using SelroLia.DOCs.Common;
	using SelroLia.DOCs.Common.Serialization;

	[DataContract]
	public class StringArrayDynamicData : ArrayDynamicData<String>
	{
		private StringArrayDynamicData()
		{
		}

		public static StringArrayDynamicData Create(String[] value)
		{
			return value == null ? null : new StringArrayDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual String[] Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override String[] GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(String[] value)
		{
			Value = value;
		}

		/// <summary>
		/// Array.Clone copies the references into a new array; strings are immutable, so the clone
		/// and the original cannot change each other's entries.
		/// </summary>
		public sealed override DynamicData<String[]> Clone()
		{
			return new StringArrayDynamicData
			{
				Value = (String[])Value?.Clone()
			};
		}
	}
}
