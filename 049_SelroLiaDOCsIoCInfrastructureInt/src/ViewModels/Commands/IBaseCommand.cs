/*
 * Extends ICommand with display data (caption, description, icon, key gesture, font weight,
 * alignment, display mode), state flags and a Guid identity. Access rights, licenses and
 * per-command settings go through separate methods, several of which take a cancellation token.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Input;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Commands;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Icons;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.Access;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Licensing;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

public interface IBaseCommand : ICommand
{
	IFontWeight CaptionFontWeight { get; set; }
	IKeyGesture KeyGesture { get; set; }
	string Caption { get; set; }
	string Description { get; set; }
	IIconShell Icon { get; set; }
	CommandAlign Alignment { get; set; }
	CommandDisplayMode DisplayMode { get; set; }
	bool IsEnabled { get; set; }
	bool IsVisible { get; set; }
	bool ExecutedByKey { get; set; }
	object Source { get; set; }
	bool IsAsync { get; }
	Guid Identifier { get; }


	void UpdateState(object parameter, CancellationToken cancellationToken);

	/// <summary>
	/// AcceptAccessCommandState takes an AccessCommandState, the counterpart to the AccessCommand
	/// entries that GetAccesses yields.
	/// </summary>
	IEnumerable<AccessCommand> GetAccesses(CancellationToken token);
	void AcceptAccessCommandState(AccessCommandState state);

	void BeginUpdate();
	void EndUpdate();

	/// <summary>
	/// Licenses are looked up against a layout view model, not against the command alone.
	/// </summary>
	IEnumerable<LicenseFunction> GetLicenses(ILayoutViewModel viewModel, CancellationToken cancellationToken);

	/// <summary>
	/// The ICommandSettingsBase returned here is the same type that ApplySettings and SaveSettings
	/// accept, so a command's settings travel through this one type.
	/// </summary>
	ICommandSettingsBase CreateSettings();

	void ApplySettings(ICommandSettingsBase settings);
	void SaveSettings(ICommandSettingsBase settings);
}
