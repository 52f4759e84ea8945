namespace SelroLia.DOCs.DatabaseObjects
{
	public static partial class Fields
	{
		/// <summary>
		/// Column of the xRefsIntArrayTable table-valued parameter (one int value a row).
		/// </summary>
		public enum xRefsIntArrayTable
		{
			value
		}
	}
}
