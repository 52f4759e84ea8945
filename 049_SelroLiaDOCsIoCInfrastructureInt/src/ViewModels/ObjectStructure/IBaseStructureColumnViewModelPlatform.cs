/*
 * Platform hook for structure columns: it builds a cell template selector from a StructureColumn
 * and a column view model, then turns that selector and a data object into a repository item.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model.ObjectStructure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectStructure
{
	public interface IBaseStructureColumnViewModelPlatform
	{
		object GetObjectStructureCellTemplateSelector(StructureColumn structureColumn, object columnVm);

		IRepositoryItem GetRepositoryItem(object cellTemplateSelector, IDataObjectViewModel uiObject);
	}
}
