namespace SelroLia.DOCs.Model.Macros
{
	/// <summary>
	/// Ключи свойств макросов.
	/// </summary>
	public enum MacroKeys
	{
		/// <summary>
		/// Код макроса.
		/// </summary>
		MacroSource,

		/// <summary>
		/// Дополнительные файлы программы.
		/// </summary>
		MacroAdditionalFiles,
	}
}
