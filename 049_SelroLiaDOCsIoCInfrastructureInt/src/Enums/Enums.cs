// Enumerations of the view-model interfaces (namespace SelroLia.DOCs.IoC.Infrastructure.Enums.*),
// written from the interfaces that use them, with the members those interfaces and their
// implementations name.

namespace SelroLia.DOCs.IoC.Infrastructure.Enums.Commands
{
	/// <summary>
	/// The bar (toolbar, menu, context menu) a command list is filled for.
	/// </summary>
	public enum BarType
	{
	}

	/// <summary>
	/// Alignment of a command on its bar.
	/// </summary>
	public enum CommandAlign
	{
	}

	/// <summary>
	/// Context a data object's properties are shown in.
	/// </summary>
	public enum Context
	{
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Enums.Common
{
	/// <summary>
	/// A yes/no setting.
	/// </summary>
	public enum BooleanFlag
	{
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Enums.DragDrop
{
	/// <summary>
	/// What a drop does with the dragged objects.
	/// </summary>
	public enum InsertAction
	{
		None,
		Copy,
		Move,
		Link
	}

	/// <summary>
	/// Where dropped objects are inserted relative to the target.
	/// </summary>
	public enum InsertPosition
	{
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Enums.Inputs
{
	/// <summary>
	/// Modifier keys held during a gesture or a drag.
	/// </summary>
	[System.Flags]
	public enum KeyModifiers
	{
		None = 0,
		Alt = 1,
		Ctrl = 2,
		Shift = 4
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Enums.Dialogs
{
	/// <summary>
	/// Result a dialog closes with.
	/// </summary>
	public enum DialogResult
	{
		OK
	}

	/// <summary>
	/// Buttons a dialog shows.
	/// </summary>
	public enum DialogButtons
	{
	}

	/// <summary>
	/// Kind of the notification shown in a dialog's footer.
	/// </summary>
	public enum DialogFooterNotificationType
	{
		Info,
		Warning,
		Error
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Enums.Columns
{
	/// <summary>
	/// Horizontal alignment of a column's header or cells.
	/// </summary>
	public enum TextAlignment
	{
		Left
	}

	/// <summary>
	/// Side a column is fixed to.
	/// </summary>
	public enum FixStyle
	{
	}

	/// <summary>
	/// How a column's cells are edited in place.
	/// </summary>
	public enum InplaceEditType
	{
	}

	/// <summary>
	/// Interval rows are grouped by in a column.
	/// </summary>
	public enum GroupInterval
	{
	}

	/// <summary>
	/// Kind of a column's summary.
	/// </summary>
	public enum SummaryType
	{
	}

	/// <summary>
	/// Gestures that start editing a cell.
	/// </summary>
	public enum BeginEditGestures
	{
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Enums.Controls.RepositoryManager
{
	/// <summary>
	/// Kind of an editor's input mask.
	/// </summary>
	public enum MaskType
	{
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Enums.PrintAndExport
{
	/// <summary>
	/// Format a view is exported to.
	/// </summary>
	public enum PrintAndExportType
	{
	}
}

namespace SelroLia.DOCs.IoC.Infrastructure.Enums.ObjectStructure
{
	/// <summary>
	/// How the object structure view creates objects.
	/// </summary>
	public enum CreationMode
	{
	}

	/// <summary>
	/// Parameter of a column settings column.
	/// </summary>
	public enum ColumnSettingsParameter
	{
	}
}
