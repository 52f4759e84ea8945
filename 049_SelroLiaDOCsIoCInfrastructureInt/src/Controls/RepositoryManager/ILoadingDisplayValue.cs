using System.ComponentModel;
using SelroLia.DOCs.IoC.Infrastructure.Enums.Controls.RepositoryManager;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
	/// <summary>
	/// Специальный объект для отображения с дополнительной логикой (с загрузкой картинки)
	/// </summary>
	public interface ILoadingDisplayValue : IDisplayValue, INotifyPropertyChanged
	{
		/// <summary>
		/// Watch PropertyChanged to learn when loading ends and the value can be redrawn.
		/// </summary>
		bool IsLoading { get; }
	}
}
