using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.Serialization;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.Server.Profiler
{
	[DataContract]
	public class RegisterResult
	{
		/// <summary>
		/// Статус авторизации
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual RegisterStatus Status { get; set; }

		/// <summary>
		/// Идентификатор сессии пользователя
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual int ClientViewId { get; set; }

		/// <summary>
		/// Имена сессий пользователей
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual List<KeyValuePair<int, string>> ClientViewNames { get; set; }

		/// <summary>
		/// Группы параметров
		/// </summary>
		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual List<SimpleParameterGroup> ParameterGroups { get; set; }
	}

	/// <summary>
	/// Простая группа параметров, используется для передачи информации от сервера к клиенту.
	/// </summary>
	[DataContract]
	[DebuggerDisplay("[{Id}] {TableName} ({Caption}) - {GroupType}/{HierarchyType}")]
	public class SimpleParameterGroup
	{
		/// <summary>
		/// Получить или задать Id группы параметров
		/// </summary>
		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual int Id { get; set; }

		/// <summary>
		/// Получить или задать Guid группы параметров
		/// </summary>
		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual Guid Guid { get; set; }

		/// <summary>
		/// Имя таблицы с данными
		/// </summary>
		[DataMember(Order = 3, EmitDefaultValue = false)]
		public virtual string TableName { get; set; }

		/// <summary>
		/// Название группы параметров
		/// </summary>
		[DataMember(Order = 4, EmitDefaultValue = false)]
		public virtual string Caption { get; set; }

		/// <summary>
		/// Группа параметров, подчинением которой является данная группа
		/// </summary>
		[DataMember(Order = 5, EmitDefaultValue = false)]
		public virtual int MasterGroupId { get; set; }

		/// <summary>
		/// Группа параметров, для которой данная группа является ведущей
		/// </summary>
		[DataMember(Order = 6, EmitDefaultValue = false)]
		public virtual int SlaveGroupId { get; set; }

		/// <summary>
		/// Тип группы параметров
		/// </summary>
		[DataMember(Order = 7, EmitDefaultValue = false)]
		public virtual ParameterGroupType GroupType { get; set; }

		/// <summary>
		/// Текст описания (комментария)
		/// </summary>
		[DataMember(Order = 8, EmitDefaultValue = false)]
		public virtual string Description { get; set; }

		/// <summary>
		/// Тип иерархии (древовидной структуры, если таковая имеется) группы параметров
		/// </summary>
		[DataMember(Order = 9, EmitDefaultValue = false)]
		public virtual ParameterGroupHierarchyType HierarchyType { get; set; }
	}
}
