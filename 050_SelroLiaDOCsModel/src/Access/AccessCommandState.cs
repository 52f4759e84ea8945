namespace SelroLia.DOCs.Model.Access
{
	/// <summary>
	/// Состояние команды в правах
	/// </summary>
	public enum AccessCommandState
	{
		/// <summary>
		/// Не определено
		/// </summary>
		NotSet,

		/// <summary>
		/// Разрешено
		/// </summary>
		Allowed,

		/// <summary>
		/// Запрещено
		/// </summary>
		Forbidden
	}
}
