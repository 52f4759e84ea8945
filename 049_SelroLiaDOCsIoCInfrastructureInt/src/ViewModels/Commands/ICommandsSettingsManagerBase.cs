/*
 * Manages saved settings for a layout's toolbar: data settings kept per command and visibility
 * kept per BarType. Apply methods push stored settings onto commands or toolbars, while Save and
 * Remove methods change what is stored.
 */
using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Commands;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

public interface ICommandsSettingsManagerBase
{
	void ApplyToolbarSettings(IToolbarViewModel toolbar, CancellationToken token);
	ILayoutViewModel Owner { get; }
	bool IsEmpty();
	void Clear();

	bool ApplyCommandDataSettings(IBaseCommand command);

	void SaveDataSettings(IBaseCommand command, ICommandSettingsBase dataSettings);
	void RemoveDataSettings(IBaseCommand command);

	void ApplyBarSettings(IToolbarViewModel toolbar, BarType barType);

	void RemoveBarSettings(BarType barType);

	void SaveBarSettings(BarType barType, bool isVisible);
}
