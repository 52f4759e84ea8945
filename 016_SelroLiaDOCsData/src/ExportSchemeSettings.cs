/*
 * Export settings for a scheme keyed by a Guid. Its stages are listed as Guids and its transitions
 * as int ids, while the import counterpart uses different types for both.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Runtime.Serialization;

	[DataContract]
	public class ExportSchemeSettings
	{
		public ExportSchemeSettings(Guid guid)
		{
			Guid = guid;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid Guid { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual Guid[] Stages { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual int[] Transitions { get; set; }
	}
}
