/*
 * Command collection for a preview panel that fills a commands list on behalf of a layout owner.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Commands;

public interface IPreviewPanelCommandCollection : ICommandCollection
{
	void FillCommands(ILayoutViewModel owner, ICommandsList commands);
}
