using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using SelroLia.DOCs.Model.Desktop;

namespace SelroLia.DOCs.Model
{
	/// <summary>
	/// Интерфейс
	/// </summary>
	public interface IModelCallback
	{
		/// <summary>
		/// Выполнение операции рабочего стола
		/// </summary>
		/// <param name="operation">Операция рабочего стола</param>
		/// <param name="context">Контекст</param>
		/// <returns>Была ли операция выполнена</returns>
		bool OnDesktopOperation(DesktopOperationInfo operation, object context);

		/// <summary>
		/// Выполнение операции рабочего стола
		/// </summary>
		/// <param name="operation">Операция рабочего стола</param>
		/// <param name="context">Контекст</param>
		/// <returns>Была ли операция выполнена</returns>
		Task<bool> OnDesktopOperationAsync(DesktopOperationInfo operation, object context);

		/// <summary>
		/// Возможна ли перезапись файла по указанному пути
		/// </summary>
		/// <param name="filePath">Путь к файлу</param>
		/// <returns>Возможна ли перезапись файла по указанному пути</returns>
		bool CanOverwriteFile(string filePath);

		/// <summary>
		/// Объявляет метод, который позволяет отобразить сообщение в графическом интерфейсе.
		/// </summary>
		/// <param name="message">Текст сообщения</param>
		/// <param name="type">Тип сообщения</param>
		/// <returns>Результат обработки сообщения</returns>
		CallbackDialogResult ShowMessage(string message, MessageDialogType type);

		/// <summary>
		/// Returns whether the caller is on a worker thread. The implementing host decides what
		/// counts as one.
		/// </summary>
		bool IsWorkerThread();
	}

	/// <summary>
	/// Takes plain text descriptions of progress. It is not System.IProgress&lt;T&gt;, which is
	/// generic and lives in another namespace.
	/// </summary>
	public interface IProgress
	{
		void Report(string description);
	}

	/// <summary>
	/// A loading step run against a server connection. It gets a sink for status text and a token
	/// for stopping early.
	/// </summary>
	public delegate Task LoadingCallback(ServerConnection connection, IProgress waiting, CancellationToken cancellation);

	public enum MessageDialogType
	{
		Warning,
		Information,
		Question,
		QuestionWithCancel,
	}

	/// <summary>
	/// Members follow the names and numeric order of System.Windows.Forms.DialogResult, from None =
	/// 0 to No = 7. A cast between the two therefore maps each member to its namesake, and
	/// reordering these members would break that cast.
	/// </summary>
	public enum CallbackDialogResult
	{
		None,
		OK,
		Cancel,
		Abort,
		Retry,
		Ignore,
		Yes,
		No
	}
}
