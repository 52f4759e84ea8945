/*
 * One bar that holds commands, with caption, visibility, enabled state, dock side and main menu or
 * status bar flags; Load fills it, GetCommands reads it back and ClearCommands empties it.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Commands;
using SelroLia.DOCs.IoC.Infrastructure.Enums.UI;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

public interface IBarViewModel
{
	string Caption { get; set; }
	bool IsVisible { get; set; }
	bool IsEnabled { get; set; }
	BarType Type { get; }
	bool IsMainMenu { get; set; }
	bool IsStatusBar { get; set; }

	void Load(IEnumerable<IBaseCommand> commands);
	/// <summary>
	/// Type has no setter, so this method is the interface's only way to change the bar type.
	/// </summary>
	void SetType(BarType type);

	IEnumerable<IBaseCommand> GetCommands();

	DockPanelDock Dock { get; set; }
	void ClearCommands();
}
