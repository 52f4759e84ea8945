namespace SelroLia.Reporting
{
	/// <summary>
	/// Which rows a report's master table gets from the objects of its context. The report
	/// stores the value as a number. The data-set reader knows the Simple*/Tree* kinds; the other
	/// names are the ones the contexts, the report settings and the BOM generators use for the
	/// same kinds. A "Selected" kind leaves out the rows of the chosen objects themselves, its
	/// "All" partner keeps them (flagged s_Selected).
	/// </summary>
	public enum ReportContentType
	{
		/// <summary>
		/// Not chosen by the caller: the report's own setting is used.
		/// </summary>
		Unknown = 0,
		ObjectTemplate = Unknown,

		/// <summary>
		/// The whole reference, each top object followed by its subtree (or the objects the
		/// filter finds); for reports run with no object.
		/// </summary>
		Tree = 1,
		RootObject = Tree,
		NoObject = Tree,
		Reference = Tree,

		/// <summary>
		/// The first chosen object (with child levels as far as FillChildObjectsLevel asks).
		/// </summary>
		SimpleSelected = 2,
		CurrentRow = SimpleSelected,
		ReferenceObject = SimpleSelected,
		Table = SimpleSelected,

		/// <summary>
		/// Each chosen object (with child levels as far as FillChildObjectsLevel asks).
		/// </summary>
		SimpleBase = 3,
		CurrentRows = SimpleBase,
		Objects = SimpleBase,
		All = SimpleBase,

		/// <summary>
		/// The chosen objects and all their descendants, one flat list.
		/// </summary>
		SimpleTree = 4,
		AllRows = SimpleTree,
		AllObjects = SimpleTree,

		/// <summary>
		/// All descendants of the chosen objects, one flat list.
		/// </summary>
		SimpleChildren = 5,
		SelectedRows = SimpleChildren,
		SelectedObjects = SimpleChildren,

		/// <summary>
		/// The chosen objects with their whole subtrees.
		/// </summary>
		SimpleWithChildren = 6,
		AllRowsAndChildRows = SimpleWithChildren,
		AllStructures = SimpleWithChildren,

		/// <summary>
		/// The subtrees of the chosen objects.
		/// </summary>
		TreeWithChildren = 7,
		SelectedRowsAndChildRows = TreeWithChildren,
		SelectedStructures = TreeWithChildren,

		/// <summary>
		/// The chosen objects with their children down to FillChildObjectsLevel.
		/// </summary>
		SimpleWithSelfChildren = 8,
		AllRowsAndChildRelationRows = SimpleWithSelfChildren,
		AllRelations = SimpleWithSelfChildren,

		/// <summary>
		/// The children of the chosen objects down to FillChildObjectsLevel.
		/// </summary>
		TreeWithSelfChildren = 9,
		SelectedRowsAndChildRelationRows = TreeWithSelfChildren,
		SelectedRelations = TreeWithSelfChildren,
	}
}
