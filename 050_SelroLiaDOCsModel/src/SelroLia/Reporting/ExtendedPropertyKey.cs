using System;

namespace SelroLia.Reporting
{
	/// <summary>
	/// Keys of the extended properties of report tables, columns and relations that the data-set
	/// reader acts on.
	/// </summary>
	public static class ExtendedPropertyKey
	{
		/// <summary>
		/// Of a column: its <see cref="Reporting.ReportColumnType"/>.
		/// </summary>
		public const String ReportColumnType = "ReportColumnType";

		/// <summary>
		/// Of a relation: the child table is filled with this <see cref="ReportContentType"/> from
		/// the linked object.
		/// </summary>
		public const String ContentType = "ContentType";

		/// <summary>
		/// Of a relation: the child rows are one linked object (true) or a list (false).
		/// </summary>
		public const String SingleObject = "SingleObject";

		/// <summary>
		/// Of a relation: the path the child rows are read by, when it is not the relation name.
		/// </summary>
		public const String Tag = "Tag";

		/// <summary>
		/// Of a relation: the child rows are filled only for selected rows.
		/// </summary>
		public const String OnlyForSelectedObjects = "OnlyForSelectedObjects";
	}
}
