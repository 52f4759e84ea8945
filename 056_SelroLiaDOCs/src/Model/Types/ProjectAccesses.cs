using SelroLia.DOCs.Model.Types;

namespace SelroLia.DOCs.Model.Types
	{
	/// <summary>
	/// Определяет доступы к данным в объекте, который представляет проект
	/// </summary>
	[System.Flags]
	public enum ProjectAccesses
	{
		/// <summary>
		/// Только чтение (без разрешения на изменения каких-либо данных)
		/// </summary>
		ReadOnly = 0,
		/// <summary>
		/// Нет ограничений
		/// </summary>
		Unlimited = 1,
		/// <summary>
		/// Можно изменять параметры проекта  
		/// </summary>
		Parameters = 2,
		/// <summary>
		/// Further rights are separate bits; they can be combined, while ReadOnly is zero, meaning
		/// no bits set.
		/// </summary>
		Resources = 4,
		Synchronization = 8,
		Children = 16
	}
}
