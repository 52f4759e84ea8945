using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.DatabaseToolkit
{
	/// <summary>
	/// Normal is 0, the default for an unset field; DataContract serialization sends members by
	/// name.
	/// </summary>
	[Serializable]
	[DataContract]
	public enum ToolkitTableActivity
	{
		/// <summary>
		/// Обычный расход.
		/// </summary>
		[EnumMember]
		Normal,
		/// <summary>
		/// Чтение в таблице существенно превосходит запись.
		/// </summary>
		[EnumMember]
		Reads,
		/// <summary>
		/// Запись в таблице существенно превосходит чтение.
		/// </summary>
		[EnumMember]
		Writes,
		/// <summary>
		/// Таблица не используется.
		/// </summary>
		[EnumMember]
		Unused
	}
}
