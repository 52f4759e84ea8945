/*
 * Serializable record pairing a user id with an XML filter string; FieldNames holds both property
 * names through nameof, so renaming a property keeps the array in step.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class AccessFilter
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Int32 UserId { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual String FilterXml { get; set; }

		public static readonly String[] FieldNames = new String[]
		{
			nameof(UserId),
			nameof(FilterXml),
		};
	}
}
