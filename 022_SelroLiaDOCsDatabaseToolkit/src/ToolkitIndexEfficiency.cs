using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.DatabaseToolkit
{
	/// <summary>
	/// DataContract serializes these by member name, so renaming a member breaks the contract.
	/// </summary>
	[Serializable]
	[DataContract]
	public enum ToolkitIndexEfficiency
	{
		/// <summary>
		/// Обычный индекс.
		/// </summary>
		[EnumMember]
		Normal,
		/// <summary>
		/// Не используется.
		/// </summary>
		[EnumMember]
		Unused,
		/// <summary>
		/// Низкая эффективность (требует доработки).
		/// </summary>
		[EnumMember]
		Ineffective,
	}
}
