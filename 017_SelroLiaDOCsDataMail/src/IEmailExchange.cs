using System;
using System.Collections.Generic;
using System.Threading;

using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail
{
	/// <summary>
	/// Operations against an external IMAP/SMTP server; most of them report failure as an
	/// EmailErrorType value instead of throwing.
	/// </summary>
	public interface IEmailExchange
	{
		// <summary>
		// Задать настройки Smtp сервера
		// </summary>
		void InitializeSmtp(SmtpSettings settings);

		// <summary>
		// Задать настройки Imap и Smtp серверов
		// </summary>
		void Initialize(IMapSettings imapSettings, SmtpSettings smtpSettings);

		// <summary>
		// Проинициализирован ли Imap клиент
		// </summary>
		bool IsImapInitialized { get; }

		// <summary>
		// Проинициализирован ли Smtp клиент
		// </summary>
		bool IsSmtpInitialized { get; }

		// <summary>
		// Последняя ошибка с сервером
		// </summary>
		EmailErrorType LastError { get; }

		// <summary>
		// Подключен ли к серверу
		// </summary>
		bool IsConnected();

		// <summary>
		// Залогинены ли мы на сервер
		// </summary>
		bool IsLoggedIn();
		
		// <summary>
		// Повторить вход в учетную запись, используя новый пароль
		// <summary>
		EmailErrorType Relogin(byte[] newPassword);

		// <summary>
		// Проверка подключения к серверу
		// </summary>
		EmailError CheckConnection();

		// <summary>
		// Получить папки
		// </summary>
		EmailErrorType GetFolders(out string[] folders);

		// <summary>
		// Скачать вложение
		// </summary>
		EmailErrorType DownloadFile(string folder, int uid, int attachmentIndex, out byte[] data);

		// <summary>
		// Скачать тело сообщения
		// <summary>
		EmailErrorType DownloadBody(string folder, int uid, out string body, out bool isHtmlBody, out FileAttachment[] htmlImages);

		// <summary>
		// Узнать разделитель папок
		// <summary>
		char GetFolderSeparator();

		// <summary>
		// Получить непрочитанные Uids
		// <summary>
		EmailErrorType GetFolderUnreadMessagesUids(string folderName, out List<int> uids);
		
		// <summary>
		// Получить Uids
		// <summary>
		EmailErrorType GetFolderUids(string folderName, out List<int> uids);

		// <summary>
		// Скачать сообщения в зависимости от требуемых удовлетворений для IBackgroundWorkerManager<GetMessagesArgs>
		// <summary>
		EmailErrorType GetMessages(string folderName, int[] uids, CancellationToken token, Action<MailMessage, CancellationToken> resultAction, bool onlyHeaders = false);
		
		// <summary>
		// Установить флаг прочтения письма
		// <summary>
		EmailErrorType SetMessageReadState(string folder, int[] uids, bool isRead);
		
		// <summary>
		// Переместить сообщения в другую папку
		// <summary>
		EmailErrorType MoveMessages(int[] uids, string fromFolder, string toFolder, out int[] movedUids);
		
		// <summary>
		// Удалить сообщения в папке
		// <summary>
		EmailErrorType DeleteMessages(string folderName, int[] uids, out int[] deletedUids);
		
		// <summary>
		// Создать корневую папку
		// <summary>
		EmailErrorType CreateRootFolder(string folderName);
		// <summary>
		// Переименовать папку
		// <summary>
		EmailErrorType RenameFolder(string oldName, string newName);

		// <summary>
		// Удалить корневую папку
		// <summary>
		EmailErrorType DeleteFolder(string folderName);
		
		// <summary>
		// Изменить настройки Smtp
		// <summary>
		void ChangeSmtpSettings(SmtpSettings settings);
		
		// <summary>
		// Отправить сообщение
		// <summary>
		bool SendMessage(MailMessage message);
		
		// <summary>
		// Добавить сообщение в папку
		// <summary>
		EmailErrorType AppendMessage(string mailbox, MailMessage message, out int uid);

		// <summary>
		// Остановить действия с сервером
		// <summary>
		void Stop();
	}
	
	// <summary>
	// Тип ошибки
	// <summary>
	public enum EmailErrorType
	{
		/// <summary>
		/// None means success; all other values name the operation that failed.
		/// </summary>
		None = 0,
		ComponentLocked = 1,
		ConnectionFailed = 2,
		LoginFailed = 3,
		SelectMailboxFailed = 4,
		AppendMessageFailed = 5,
		MoveMessageFailed = 6,
		CreateRootFolderFailed = 7,
		DeleteFolderFailed = 8,
		SetSeenFlagFailed = 9,
		SendMessageFailed = 10,
		RenameFolderFailed = 11,
        SetDeletedFlagFailed = 12
	}
}
