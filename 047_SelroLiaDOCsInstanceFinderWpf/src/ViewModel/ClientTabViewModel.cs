namespace SelroLia.DOCs.InstanceFinder.Wpf.ViewModel
{
	using System.Collections.Generic;

	using SelroLia.DOCs.UI.Utils.Common.Helpers;
	using SelroLia.DOCs.InstanceFinder.Wpf.Framework;
	using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;

	/// <summary>
	/// Представляет собой модель вкладки для клиентских приложений.
	/// </summary>
	public class ClientTabViewModel : SupportMultithreadPropertyChanged
	{
		/// <summary>
		/// The list is replaced as a whole rather than changed in place; adding or removing items
		/// in it raises no change notification.
		/// </summary>
		private List<ClientRowViewModel> _items;

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ClientTabViewModel"/>.
		/// </summary>
		/// <param name="wpfExecutor"><see cref="IFifoActionExecutor"/>, выполняющий <see cref="System.Action"/> в возникшем порядке в том же потоке.</param>
		public ClientTabViewModel(IFifoActionExecutor wpfExecutor) : base(wpfExecutor)
		{
		}

		/// <summary>
		/// Возвращает или задает список версий клиентских приложений.
		/// </summary>
		public List<ClientRowViewModel> Items
		{
			get
			{
				return _items;
			}
			set
			{
				// SetPropertyValue comes from the base class that receives the FIFO executor, so
				// assigning a new list from a background thread can still notify bindings in the
				// order the changes occurred.
				this.SetPropertyValue(ref _items, value);
			}
		}
	}
}
