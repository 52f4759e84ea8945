namespace SelroLia.DOCs.Resources.Icons
{
	/// <summary>
	/// Символы объектов, из которых берутся иконки (источник иконки элемента панели инструментов).
	/// </summary>
	public enum ObjectSymbols
	{
		/// <summary>
		/// Подпись.
		/// </summary>
		Signature,

		/// <summary>
		/// Просмотр.
		/// </summary>
		View,
	}
}
