/*
 * Saves a layout to a string and restores it from one.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.MDI;

public interface ILayoutManager
{
	string SaveLayout();

	void RestoreLayout(string layoutData);
}
