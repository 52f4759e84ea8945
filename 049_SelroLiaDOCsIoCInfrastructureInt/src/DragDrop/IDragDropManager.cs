/*
 * Disposable manager that receives its IDragDropHelper through Initialize.
 */
using System;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.DragDrop
{
	public interface IDragDropManager : IDisposable
	{
		void Initialize(IDragDropHelper dragDropHelper);
	}
}
