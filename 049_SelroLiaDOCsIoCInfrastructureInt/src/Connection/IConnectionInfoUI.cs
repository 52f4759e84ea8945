using System;
using System.ComponentModel;
using SelroLia.DOCs.Model.Connection;

namespace SelroLia.DOCs.IoC.Infrastructure.Interfaces.Connection
{
	/// <summary>
	/// UI side of the connection traffic display. Check CanRunInTask before calling it from a
	/// background task, and use GetSynchronizeInvoke to reach the GUI thread.
	/// </summary>
	public interface IConnectionInfoUI
	{
		#region Методы

		/// <summary>
		/// Received and sent byte counts each get their own view model, so each can be refreshed on
		/// its own.
		/// </summary>
		IStatusBarTrafficStringsViewModel GetReceivedBytesTextVm();
		IStatusBarTrafficStringsViewModel GetSentBytesTextVm();

		void StartDispatcherTimer(Action action);

		/// <summary>
		/// Определяет может ли вызываться метод CalculateString из задачи.
		/// </summary>
		/// <returns>Может ли вызываться метод CalculateString из задачи.</returns>
		bool CanRunInTask();

		/// <summary>
		/// Возвращает объект для обработки синхронизации, точнее для вызова методов в контексте диспетчера GUI.
		/// </summary>
		/// <returns>Объект для обработки синхронизации.</returns>
		ISynchronizeInvoke GetSynchronizeInvoke();

		#endregion
	}

	/// <summary>
	/// Text holder for one traffic counter. Refresh and RefreshFont re-apply formatting and font
	/// after settings change.
	/// </summary>
	public interface IStatusBarTrafficStringsViewModel
	{
		#region Свойства / Свойства доступные только для get

		string String { get; set; }

		#endregion // Свойства / Свойства доступные только для get

		#region Методы

		/// <summary>
		/// Обновляет форматирование текста.
		/// </summary>
		void Refresh();

		/// <summary>
		/// Обновляет стиль шрифта для подключения и группы при изменении настроек.
		/// </summary>
		void RefreshFont();

		#endregion // Методы
	}
}
