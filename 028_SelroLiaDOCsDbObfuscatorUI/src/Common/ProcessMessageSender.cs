using System;

namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
	/// <summary>
	/// Relays the core's progress calls as events. Every raise uses ?.Invoke, so a message with no
	/// subscriber is dropped silently.
	/// </summary>
	public class ProcessMessageSender : DbObfuscatorCore.Classes.IProcessMessageSender
	{
		/// <summary>
		/// Событие, возникающее при провале операции.
		/// </summary>
		public event Action OnSendActionFailedMessage;

		/// <summary>
		/// Событие, возникающее при завершении операции.
		/// </summary>
		public event Action OnSendActionFinishedMessage;

		/// <summary>
		/// Событие, отправляющее сообщение о неактивированной операции.
		/// </summary>
		public event Action<string> OnSendActionInactiveMessage;

		/// <summary>
		/// Событие, отправляющее сообщение о прогрессе операции.
		/// </summary>
		public event Action<string> OnSendActionProgress;

		/// <summary>
		/// Событие, отправляющее сообщение о прогрессе операции в процентах.
		/// </summary>
		public event Action<int, int, string> OnSendActionStepProgress;

		/// <summary>
		/// Событие, отправляющее сообщение о завершении операции.
		/// </summary>
		public event Action OnSendActionProgressComplete;

		/// <summary>
		/// Событие, отправляющее сообщение о начале операции.
		/// </summary>
		public event Action<string> OnSendActionStartedMessage;

		/// <summary>
		/// Событие, отправляющее информационное сообщение.
		/// </summary>
		public event Action<string> OnSendInfoMessage;

		/// <summary>
		/// Событие, отправляющее успешное сообщение.
		/// </summary>
		public event Action<string> OnSendSuccessMessage;

		public void SendActionFailedMessage()
		{
			OnSendActionFailedMessage?.Invoke();
		}

		public void SendActionFinishedMessage()
		{
			OnSendActionFinishedMessage?.Invoke();
		}

		public void SendActionInactiveMessage(string message)
		{
			OnSendActionInactiveMessage?.Invoke(message);
		}

		public void SendActionProgress(string message)
		{
			OnSendActionProgress?.Invoke(message);
		}

		public void SendActionProgress(int stepNumber, int stepsCount, string message)
		{
			OnSendActionStepProgress?.Invoke(stepNumber, stepsCount, message);
		}

		public void SendActionProgressComplete()
		{
			OnSendActionProgressComplete?.Invoke();
		}

		public void SendActionStartedMessage(string message)
		{
			OnSendActionStartedMessage?.Invoke(message);
		}

		public void SendInfoMessage(string message)
		{
			OnSendInfoMessage?.Invoke(message);
		}

		public void SendSuccessMessage(string message)
		{
			OnSendSuccessMessage?.Invoke(message);
		}
	}
}
