/*
 * Cell template selector for hierarchy link values, given a server connection through Initialize.
 */
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Administration.Management
{
	public interface IHierarchyLinkParameterValueCellTemplateSelector
	{
		void Initialize(ServerConnection connection);
	}
}
