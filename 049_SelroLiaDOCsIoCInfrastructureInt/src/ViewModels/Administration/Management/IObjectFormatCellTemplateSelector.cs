/*
 * Cell template selector initialized with a server connection and the view model that owns its
 * dialogs.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Administration.Management
{
	public interface IObjectFormatCellTemplateSelector
	{
		void Initialize(ServerConnection connection, IViewModel dialogsOwner);
	}
}
