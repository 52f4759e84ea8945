/*
 * WPF counterpart that stores link settings per parent command, command and bar type. Initialize
 * hands it a base manager, LoadSettings fills it from an ICommandManagerSettingsDataBase, and
 * CopyFrom takes over another manager's content.
 */
using System.Collections.Generic;
using System.Threading;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Commands;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

public interface ICommandsSettingsManagerWpf
{
	void CopyFrom(ICommandsSettingsManagerWpf manager);
	bool IsEmpty();
	void Clear();

	void ApplyLinkInfoSettings(IBaseCommand parent, IList<IBaseCommand> commands, BarType barType, CancellationToken token);

	void ApplyLinksSettings(IBaseCommand parent, ICollection<ICommandLink> commandsLinks, BarType barType, CancellationToken token);

	void Initialize(ICommandsSettingsManagerBase commandsSettingsManagerBase);

	void LoadSettings(ICommandManagerSettingsDataBase settings, CancellationToken cancellationToken);

	void SaveLinkSettings(ICommandLinkSettings setting);

	/// <summary>
	/// The nullable return allows for no settings existing for that parent, command and bar type.
	/// </summary>
	ICommandLinkSettings? GetLinkSettings(IBaseCommand parent, IBaseCommand command, BarType barType);

	IEnumerable<ICommandLinkSettings> GetLinkSettings(IBaseCommand parent, BarType barType);
}
