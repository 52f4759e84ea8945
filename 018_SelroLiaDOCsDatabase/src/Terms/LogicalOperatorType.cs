namespace SelroLia.DOCs.Database.Terms
{
	/// <summary>
	/// Тип логических условий
	/// </summary>
	public enum LogicalOperatorType
	{
		/// <summary>
		/// И
		/// </summary>
		And,

		/// <summary>
		/// ИЛИ
		/// </summary>
		Or,

        /// <summary>
        /// ELSE
        /// </summary>
        Else
	}
}
