/*
 * Base editor with popup-open state and a call that closes the popup.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IPopupEditor : IBaseEditor
	{
		void ClosePopup();

		bool IsPopupOpen { get; }
	}
}
