/*
 * One part of an import result, sent in a series. Each part carries a state, a counter against a
 * total count, optional objects or object names, and three int-keyed maps of results. Unlike the
 * export part, its counters are long values and it carries no data bytes.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	[DataContract]
	public class ImportPartMessage
	{
		[DataMember(Order = 1, EmitDefaultValue = false)] public virtual IntPtr ObjectHandle { get; set; }
		[DataMember(Order = 2, EmitDefaultValue = false)] public virtual ImportPartState State { get; set; }
		[DataMember(Order = 3, EmitDefaultValue = false)] public virtual long Counter { get; set; }
		[DataMember(Order = 4, EmitDefaultValue = false)] public virtual long TotalCount { get; set; }
		[DataMember(Order = 5, EmitDefaultValue = false)] public virtual IReadOnlyCollection<ReferenceDataObject> Objects { get; set; }
		[DataMember(Order = 6, EmitDefaultValue = false)] public virtual ImportPartObjectNames ObjectNameType { get; set; }
		[DataMember(Order = 7, EmitDefaultValue = false)] public virtual string[] ObjectNames { get; set; }
		/// <summary>
		/// These three maps are keyed by int; a null map is left out of the serialized form.
		/// </summary>
		[DataMember(Order = 8, EmitDefaultValue = false)] public virtual Dictionary<int, List<int>> ImportedObjects { get; set; }
		[DataMember(Order = 9, EmitDefaultValue = false)] public virtual Dictionary<int, int> IdCompliances { get; set; }
		[DataMember(Order = 10, EmitDefaultValue = false)] public virtual Dictionary<int, string> ErrorMessages { get; set; }
	}
}
