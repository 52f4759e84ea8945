/*
 * Carries one parent and child id pair with a Guid for a hierarchy link check; the debugger shows
 * it as parent->child followed by the Guid.
 */
using System;
using System.Diagnostics;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
	/// <summary>
	/// Данные для проверки связи в иерархии.
	/// </summary>
	[DataContract]
	[DebuggerDisplay(@"{ParentId}->{ChildId} {Guid}")]
	public class CheckHierarchyLinkData
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual Guid Guid { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int ParentId { get; set; }

		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual int ChildId { get; set; }
	}
}
