using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common.Interfaces;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Plugins;
using SelroLia.DOCs.Data.Search;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Data.Profiler
{
	/// <summary>
	/// Parameter group description; the debugger display shows id, table, caption and both type
	/// values.
	/// </summary>
	[DataContract]
	[DebuggerDisplay("[{Id}] {TableName} ({Caption}) - {GroupType}/{HierarchyType}")]
	public class SimpleParameterGroup
	{
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual System.Int32 Id { get; set; }

		/// <summary>
		/// An empty Guid is omitted on the wire.
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual System.Guid Guid { get; set; }

		/// <summary>
		/// Имя таблицы, к которой привязана группа параметров.
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual System.String TableName { get; set; }

		/// <summary>
		/// Имя группы параметров.
		/// </summary>
		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual System.String Caption { get; set; }

		/// <summary>
		/// Мастер группа.
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual System.Int32 MasterGroupId { get; set; }

		/// <summary>
		/// Cлейв группа.
		/// </summary>
		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual System.Int32 SlaveGroupId { get; set; }

		/// <summary>
		/// Тип группы.
		/// </summary>
		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual ParameterGroupType GroupType { get; set; }

		/// <summary>
		/// Описание.
		/// </summary>
		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual System.String Description { get; set; }

		/// <summary>
		/// Тип хранения данных параметра в таблице комплексного параметра для метода UseTableKey.
		/// </summary>
		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual ParameterGroupHierarchyType HierarchyType { get; set; }
	}
}
