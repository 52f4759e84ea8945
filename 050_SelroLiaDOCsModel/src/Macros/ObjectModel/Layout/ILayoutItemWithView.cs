using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.Macros.ObjectModel.Layout
{
	/// <summary>
	/// Layout item with a selectable view, taken from GetViews.
	/// </summary>
	public interface ILayoutItemWithView : ILayoutItem
	{
		/// <summary>
		/// Установка выбранного вида.
		/// </summary>
		/// <param name="view"> Выбранный вид </param>
		void SetView(ISettingsView view);

		/// <summary>
		/// Установка выбранного вида.
		/// </summary>
		/// <param name="view"> Выбранный вид </param>
		/// <param name="token"> Токен отмены для операции </param>
		Task SetViewAsync(ISettingsView view, CancellationToken token = default);

		/// <summary>
		/// Получает коллекцию видов, доступных для объекта справочника, для которого отображается элемент.
		/// </summary>
		/// <returns> Коллекция видов. </returns>
		ReadOnlyCollection<ISettingsView> GetViews();

		/// <summary>
		/// Получает текущий вид элемента.
		/// </summary>
		/// <returns> Получает вид, выбранный в элементе. </returns>
		ISettingsView GetCurrentView();
	}
}
