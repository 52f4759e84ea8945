namespace SelroLia.DOCs.Model.Macros.ObjectModel.Types
{
	/// <summary>
	/// Имена поддерживаемых по умолчанию типов, которыми действия блок-схемы называют тип своего результата.
	/// </summary>
	public enum DefaultSupportedTypeName
	{
		/// <summary>
		/// Логическое значение.
		/// </summary>
		BooleanValue,

		/// <summary>
		/// Коллекция подписей.
		/// </summary>
		SignatureObjectCollection,
	}
}
