/*
 * Holds grid view settings: focus and fixed rows kept as object path strings, line, wrapping and
 * width flags, bottom panel sizes, filtering, column, font and property panel settings, and
 * command restrictions.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.Common;
using SelroLia.DOCs.IoC.Infrastructure.Enums.UI;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using System.Collections.Generic;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.SettingData
{
	public interface IGridSettingsData
	{
		string FocusedObjectPath { get; set; }
		bool AllowPerPixelScrolling { get; set; }
		bool AllowCascadeUpdate { get; set; }

		BooleanFlag AutoWidth { get; set; }

		BooleanFlag ShowHorizontalLines { get; set; }
		BooleanFlag ShowVerticalLines { get; set; }
		bool ShowNodeConnectingLines { get; set; }
		BooleanFlag UseRowColorAlternation { get; set; }

		BooleanFlag AllowTextWrapping { get; set; }

		double BottomPanelTopAreaSize { get; set; }
		double BottomPanelBottomAreaSize { get; set; }

		bool ShowAutoFilterRow { get; set; }

		bool ShowFilterPanel { get; set; }

		string ViewSelections { get; set; }

		bool PrintSelectedRowsOnly { get; set; }

		bool ShowTotalSummary { get; set; }

		bool AllowColumnsCustomization { get; set; }

		bool AllowColumnsSort { get; set; }

		bool AllowColumnFilter { get; set; }

		IColumnsSettingsCollection Columns { get; set; }

		IFontSettingsData FontSettings { get; set; }

		IPropertyPanelSettingsData PropertyPanel { get; set; }

		bool ShowAllCommands { get; set; }
		List<ICommandInfo> RestrictiveCommandsList { get; set; }

		/// <summary>
		/// AllowRowFixing is a RowFixingPosition. Objects fixed at the top and at the bottom are
		/// kept in separate lists, stored as strings like FocusedObjectPath.
		/// </summary>
		RowFixingPosition AllowRowFixing { get; set; }
		List<string> FixedTopObjectPaths { get; set; }
		List<string> FixedBottomObjectPaths { get; set; }

		/// <summary>
		/// FilterExpression is a string with IsFilterEnabled as a separate switch, so an expression
		/// can be kept while filtering is off.
		/// </summary>
		string FilterExpression { get; set; }
		bool IsFilterEnabled { get; set; }

		bool ImmediateShowEditor { get; set; }

		bool IsDragDropEnabled { get; set; }
	}
}
