/*
 * Import settings for a scheme keyed by the Guid given at construction, with stages as int ids and
 * transitions as structured values.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class ImportSchemeSettings
	{
		public ImportSchemeSettings(Guid guid)
		{
			Guid = guid;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid Guid { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int[] Stages { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual SchemeStageTransition[] Transitions { get; set; }
	}
}
