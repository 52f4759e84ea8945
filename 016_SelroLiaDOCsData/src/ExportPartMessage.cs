/*
 * One part of an export result, sent in a series. Each part carries a state, a counter against a
 * total count, a slice of the output bytes, and optional reference data objects or object names.
 */
namespace SelroLia.DOCs.Data
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.Serialization;

	[DataContract]
	public class ExportPartMessage
	{
		[DataMember(Order = 1, EmitDefaultValue = false)] public virtual IntPtr ObjectHandle { get; set; }
		[DataMember(Order = 2, EmitDefaultValue = false)] public virtual ExportPartState State { get; set; }
		[DataMember(Order = 3, EmitDefaultValue = false)] public virtual int Counter { get; set; }
		[DataMember(Order = 4, EmitDefaultValue = false)] public virtual int TotalCount { get; set; }
		/// <summary>
		/// An ArraySegment covers only its offset and count within the underlying array, so readers
		/// must use that range and not the whole array.
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)] public virtual ArraySegment<byte> StreamPart { get; set; }
		[DataMember(Order = 6, EmitDefaultValue = false)] public virtual IReadOnlyCollection<ReferenceDataObject> Objects { get; set; }
		[DataMember(Order = 7, EmitDefaultValue = false)] public virtual ExportPartObjectNames ObjectNameType { get; set; }
		[DataMember(Order = 8, EmitDefaultValue = false)] public virtual string[] ObjectNames { get; set; }
	}
}
