namespace SelroLia.DOCs.InstanceFinder.Wpf.ViewModel
{
	using SelroLia.DOCs.InstanceFinder.Wpf.Framework;
	using SelroLia.DOCs.Common.Helpers.MultiThreading.Executors;

	/// <summary>
	/// Представляет собой модель строки со сведениями о версии клиента.
	/// </summary>
	public class ClientRowViewModel : ProductRowViewModel
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ClientRowViewModel"/>.
		/// </summary>
		/// <param name="productName">Название продукта.</param>
		/// <param name="language">Язык продукта.</param>
		/// <param name="setupDirectory">Путь к каталогу с установлщиком программы.</param>
		/// <param name="versionInfoViewModel">Модель строки дополнительной информации с версией продукта.</param>
		/// <param name="runClientCommand">Команда запуска клиентского приложения.</param>
		/// <param name="wpfExecutor"><see cref="IFifoActionExecutor"/>, выполняющий <see cref="System.Action"/> в возникшем порядке в том же потоке.</param>
		/// <param name="instance">Экземпляр.</param>
		public ClientRowViewModel(string productName,
			string language, string setupDirectory,
			VersionInfoViewModel versionInfoViewModel,
			DelegateCommand runClientCommand,
			IFifoActionExecutor wpfExecutor,
			string instance) : base(versionInfoViewModel, wpfExecutor)
		{
			// All values are stored as given, with no null or empty checks, so the row shows
			// whatever the caller supplies.
			this.ProductName = productName;
			this.Language = language;
			this.SetupDirectory = setupDirectory;
			// The command is passed in from outside rather than created here, so several rows can
			// share one command instance and its CanExecute logic.
			this.RunClientCommand = runClientCommand;
			this.Instance = instance;
		}

		/// <summary>
		/// Возвращает название клиентского приложения.
		/// </summary>
		public string ProductName { get; }

		/// <summary>
		/// Возвращает язык клиентского приложения.
		/// </summary>
		public string Language { get; }

		/// <summary>
		/// Возвращает папку с файлами клиентского приложения.
		/// </summary>
		public string SetupDirectory { get; }

		/// <summary>
		/// Возвращает экземпляр.
		/// </summary>
		public string Instance { get; }

		/// <summary>
		/// Возвращает команду запуска клиентского приложения.
		/// </summary>
		public DelegateCommand RunClientCommand { get; }
	}
}
