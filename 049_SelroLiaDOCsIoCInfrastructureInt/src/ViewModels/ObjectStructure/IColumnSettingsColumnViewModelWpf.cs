/*
 * Two-step contract for column settings: a selector built from a parameter group, a column
 * settings parameter and a server connection is passed with a data object to get a repository
 * item, so both calls must agree on the selector's real type.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.ObjectStructure;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.ObjectStructure
{
	public interface IColumnSettingsColumnViewModelWpf
	{
		object GetCellTemplateSelector(ParameterGroup parameterGroup, ColumnSettingsParameter column, ServerConnection connection);

		IRepositoryItem GetRepositoryItem(object cellTemplateSelector, IDataObjectViewModel uiObject);
	}
}
