namespace SelroLia.DOCs.Model.Macros
{
	/// <summary>
	/// Тип сообщения
	/// </summary>
	public enum TypeLogMessage
	{
		/// <summary>
		/// Error is the zero value and so the default of this type.
		/// </summary>
		Error,
		Warning,
		Information
	}
}
