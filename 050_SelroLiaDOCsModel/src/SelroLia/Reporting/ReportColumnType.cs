namespace SelroLia.Reporting
{
	/// <summary>
	/// Where a report column's value comes from (the column's "ReportColumnType" extended
	/// property; a column without one reads the object). The data-set reader knows the first
	/// names of each value; the others are the names the report designers give the same kinds.
	/// </summary>
	public enum ReportColumnType
	{
		/// <summary>
		/// A value of the row's object, by parameter or path (a leading '^' is dropped).
		/// </summary>
		ReferenceObject = 0,
		CAPTION = ReferenceObject,
		WINDCHILL = ReferenceObject,
		Object = ReferenceObject,
		ObjectParameter = ReferenceObject,
		Expression = ReferenceObject,

		/// <summary>
		/// A value of the row's parent object.
		/// </summary>
		RelationObject = 1,
		ParentRelation = RelationObject,
		PARENT_RELATION = RelationObject,

		/// <summary>
		/// The local path of a file the object links to.
		/// </summary>
		File = 2,
		REF_TO_FILE = File,
		LinkToFragment = File,
		Plain = File,

		/// <summary>
		/// A parameter of the hierarchy link the row's object was reached by (leading '+' or '`'
		/// dropped).
		/// </summary>
		LinkData = 3,
		Special = LinkData,
		Quantity = LinkData,
		Structure = LinkData,

		/// <summary>
		/// A parameter of the hierarchy link the row's parent was reached by.
		/// </summary>
		ParentLinkData = 4,
		BomMacros = ParentLinkData,

		/// <summary>
		/// The amount multiplied down the tree.
		/// </summary>
		TotalAmount = 5,
		Summary = TotalAmount,

		/// <summary>
		/// The result of the column's "Macros" formula.
		/// </summary>
		Macro = 6,
		GroupParameter = Macro,
	}
}
