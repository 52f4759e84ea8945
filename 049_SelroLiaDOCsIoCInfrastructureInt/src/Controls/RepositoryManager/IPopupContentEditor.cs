/*
 * Popup editor that also exposes the text used for automatic search.
 */
namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	public interface IPopupContentEditor : IPopupEditor
	{
		string AutoSearchText { get; }
	}
}
