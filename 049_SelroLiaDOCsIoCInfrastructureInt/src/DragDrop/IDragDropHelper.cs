/*
 * Drag-and-drop policy for a data source. A settable flag enables dragging, and GetAllowedEffects
 * maps a selection to the insert actions it permits. InsertObjects performs an insert
 * asynchronously and returns a bool. IDataSourceViewModel exposes one of these as DragDropHelper.
 */
using System.Collections.Generic;
using SelroLia.DOCs.IoC.Infrastructure.Enums.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.DragDrop;
using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.DragDrop
{
	public interface IDragDropHelper
	{
		bool IsDragEnabled { get; set; }
		InsertAction GetAllowedEffects(IReadOnlyList<IDataObjectViewModel> selection);

		Task<bool> InsertObjects(IInsertData insertData, InsertAction insertAction, CancellationToken cancellationToken);
	}
}
