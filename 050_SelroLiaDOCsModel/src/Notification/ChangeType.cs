namespace SelroLia.DOCs.Model.Notification
{
	/// <summary>
	/// None is the zero value and so the default when no change is set.
	/// </summary>
	public enum ChangeType
	{
		/// <summary>
		/// Нет изменений.
		/// </summary>
		None,
		/// <summary>
		/// Добавлен.
		/// </summary>
		Added,
		/// <summary>
		/// Изменен.
		/// </summary>
		Changed,
		/// <summary>
		/// Удален.
		/// </summary>
		Deleted,
	}
}
