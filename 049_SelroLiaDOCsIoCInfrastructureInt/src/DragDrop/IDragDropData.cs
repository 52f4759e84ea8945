/*
 * Insert data for a drag-and-drop, initialized with a target view model and an insert position. It
 * has a Handled flag that handlers can set.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.DragDrop;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.DragDrop
{
	public interface IDragDropData : IInsertData
	{
		bool Handled { get; set; }
		void Initialize(IDataObjectViewModel target, InsertPosition insertType);
	}
}
