/*
 * Describes one toolbox: its name, interface name, system flag and categories. A category can be
 * looked up by name through the indexer, and GetItems returns the toolbox's items as a list.
 */
using System.Collections.Generic;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Flowchart
{
	public interface IToolboxActivityInfo
	{
		#region Properties
		string Name { get; }

		string ToolboxInterfaceName { get; }

		bool IsSystem { get; }

		List<IToolboxCategoryActivityInfo> Categories { get; }

		IToolboxCategoryActivityInfo this[string categoryName] { get; }
		#endregion

		#region Methods
		List<IToolboxItemActivityInfo> GetItems();
		#endregion
	}
}
