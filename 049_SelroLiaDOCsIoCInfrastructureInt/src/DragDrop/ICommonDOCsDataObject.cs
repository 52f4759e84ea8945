/*
 * Drag-and-drop payload that collects data providers through Add, which returns a bool. It exposes
 * the dragged view models and a settable move flag, and has BeginInit and EndInit calls alongside.
 */
using System.Collections.Generic;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.Utils.DataObjects;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.DragDrop
{
	public interface ICommonDOCsDataObject
	{
		bool IsMoving { get; set; }
		IReadOnlyList<IDataObjectViewModel> UIObjects { get; }

		void BeginInit();
		void EndInit();

		bool Add(IDataProvider dataProvider);
	}
}
