/*
 * Repository item that hosts layout content in a popup. CanOpen gates opening for a given editor,
 * and BeforeOpen and AfterClose take that editor around the popup. GetSelectedValueFromPopup reads
 * the chosen value.
 */
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IRepositoryItemPopupContentBaseEditor : IRepositoryItem
	{
		bool IsDefaultButtonEnabled { get; }
		ILayoutViewModel PopupContent { get; }

		bool CanOpen(IPopupContentEditor popupEditBase);
		void BeforeOpen(IPopupContentEditor editor);
		void AfterClose(IPopupContentEditor editor);

		object GetSelectedValueFromPopup();
	}
}
