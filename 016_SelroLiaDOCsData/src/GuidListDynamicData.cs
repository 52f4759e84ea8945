/*
 * Holds a list of Guid values as the single data-contract member of a list wrapper. Create builds
 * the wrapper, GetValue and SetValue read or replace that same list, and Clone makes an
 * independent copy.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class GuidListDynamicData : ListDynamicData<Guid>
	{
		/// <summary>
		/// Private, so code outside the class can get instances only through Create or Clone.
		/// </summary>
		private GuidListDynamicData()
		{
		}

		public static GuidListDynamicData Create(List<Guid> value)
		{
			// A null list gives a null wrapper. Otherwise the caller's list itself is stored, not
			// copied, so later edits to it show through.
			return value == null ? null : new GuidListDynamicData { Value = value };
		}

		[DataMember(Order = 300, EmitDefaultValue = false)]
		public virtual List<Guid> Value { get; set; }

		public sealed override object GetWrappedValue()
		{
			return Value;
		}

		public sealed override List<Guid> GetValue()
		{
			return Value;
		}

		public sealed override void SetValue(List<Guid> value)
		{
			Value = value;
		}

		public sealed override DynamicData<List<Guid>> Clone()
		{
			// ToList builds a new list, and since Guid is a value type the copy shares no elements
			// with the source. A null Value stays null.
			return new GuidListDynamicData
			{
				Value = Value?.ToList()
			};
		}
	}
}
