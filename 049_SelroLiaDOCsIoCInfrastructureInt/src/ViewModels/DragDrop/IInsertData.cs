/*
 * Insert request from drag and drop: the data carried, the target view model and an
 * InsertPosition.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.DragDrop;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.UI;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.DragDrop;

public interface IInsertData
{
	IDataObject DataAdapter { get; }

	IDataObjectViewModel Target { get; }

	InsertPosition InsertPosition { get; }
}
