/*
 * One named toolbox category with a mutable item list, expand and sort flags, and a Copy method.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IToolboxCategoryActivityInfo
	{
		#region Properties
		string Name { get; }

		List<IToolboxItemActivityInfo> Items { get; }

		bool IsExpandedByDefault { get; set; }

		bool AllowSort { get; set; }

		IToolboxCategoryActivityInfo Copy();
		#endregion
	}
}
