/*
 * Drag-and-drop helper for the navigation panel. It is initialized with a selection owner and
 * creates shortcuts from IInsertData asynchronously, returning a bool.
 */
using System.Threading;
using System.Threading.Tasks;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.DragDrop;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.References.NavigationPanel
{
	public interface INavigationPanelReferenceDragDropHelper : IDragDropHelper
	{
		void Initialize(ISupportSelection owner);
		Task<bool> CreateShortcuts(IInsertData insertData, CancellationToken cancellationToken);
	}
}
