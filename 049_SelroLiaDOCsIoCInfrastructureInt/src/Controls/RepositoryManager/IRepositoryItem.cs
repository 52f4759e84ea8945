/*
 * Editor configuration bound to a server connection and XML settings. Initialize or
 * InitializeAsync supply these, and Connection and XmlData read them back. Besides flags for
 * editability and null handling, it turns an edit value into plain text or into a display object.
 * The GetDisplayValueObject overload that takes an IAsyncEditor gives the implementer an editor it
 * can ask to refresh its text.
 */
using SelroLia.DOCs.IoC.Infrastructure.Enums.Controls.RepositoryManager;
using SelroLia.DOCs.IoC.Infrastructure.Interfaces.ViewModels.Base;
using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Configuration.ControlSettings;
using System.Threading;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Controls.RepositoryManager
{
    public interface IRepositoryItem
	{
        /// <summary>
        /// Асинхронная инициализация
        /// </summary>
        void InitializeAsync(ServerConnection connection, SelroliaRepositoryItemXMLData xmlData);
		/// <summary>
		/// Only this initializer takes a cancellation token. InitializeAsync returns void, so its
		/// callers get no task to await.
		/// </summary>
		void Initialize(ServerConnection connection, SelroliaRepositoryItemXMLData xmlData, CancellationToken cancellationToken);
		IDisplayValue GetDisplayValueObject(object editValue, IDataObjectViewModel dataObjectViewModel);

		bool IsReadOnly { get; set; }
		bool IsTextEditable { get; set; }
		bool AllowNull { get; set; }
		/// <summary>
		/// NullValue, NullText and the two ShowNullText flags together describe how an absent value
		/// is stored and shown.
		/// </summary>
		object NullValue { get; set; }
		string NullText { get; set; }
		bool ShowNullText { get; set; }
		bool ShowNullTextForEmptyValue { get; set; }
		bool UseDisplayObjectWhenGrouping { get; }
		bool UpdateValueOnApplyChanged { get; set; }

		bool ShowSpecialButtons { get; set; }

		ServerConnection Connection { get; }
		SelroliaRepositoryItemXMLData XmlData { get; }

		string GetDisplayText(object editValue);
		void Reset(bool isClosing);

		/// <summary>
		/// Получить объект для отображения. В ячейках ссылок может показваться картинка и отображаемый текст, 
		/// для получения картинки требуется обращение к серверу.
		/// </summary>
		IDisplayValue GetDisplayValueObject(object editValue, IDataObjectViewModel dataObjectViewModel, IAsyncEditor editor);
	}
}
