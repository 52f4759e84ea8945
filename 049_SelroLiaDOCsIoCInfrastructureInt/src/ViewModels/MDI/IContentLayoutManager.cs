/*
 * Layout manager that can also hide an overlay panel and add a toolbox if none exists yet.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.MDI; 

public interface IContentLayoutManager : ILayoutManager
{
	void HideOverlayPanel();

	void AddToolboxIfNotExist();
}
