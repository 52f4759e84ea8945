namespace SelroLia.DOCs.ServerSetup.Actions
{
	/// <summary>
	/// Диапозон номеров.
	/// </summary>
	public enum ScriptNumbersRange
	{
		/// <summary>
		/// Любой номер.
		/// </summary>
		All,

		/// <summary>
		/// Номера меньше указанного номера.
		/// </summary>
		Less,

		/// <summary>
		/// Номера меньше или равные указанному номеру.
		/// </summary>
		LessOrEqual,

		/// <summary>
		/// Номера равные указанному номеру.
		/// </summary>
		Equal,

		/// <summary>
		/// Номера больше или равные указанному номеру.
		/// </summary>
		GreaterOrEqual,

		/// <summary>
		/// Номера больше указанного номера.
		/// </summary>
		Greater,

		/// <summary>
		/// Номера в интервале между указанными номерами.
		/// </summary>
		InRange,

		/// <summary>
		/// Номера в интервале между указанными номерами включая начальный номер.
		/// </summary>
		InRangeIncludeMin,

		/// <summary>
		/// Номера в интервале между указанными номерами, включая конечный номер.
		/// </summary>
		InRangeIncludeMax,

		/// <summary>
		/// Номера в интервале между указанными номерами включая обе границы интервала.
		/// </summary>
		InRangeIncludeBoth,
	}
}
