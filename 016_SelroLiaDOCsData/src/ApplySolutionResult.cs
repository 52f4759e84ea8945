/*
 * Data contract returning two lists of ObjectFlag entries, StageChanged and SignatureAdded; a list
 * left null is omitted when serialized.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	[DataContract]
	public class ApplySolutionResult
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual List<ObjectFlag> StageChanged
		{
			get; set;
		}

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual List<ObjectFlag> SignatureAdded
		{
			get; set;
		}
	}
}
