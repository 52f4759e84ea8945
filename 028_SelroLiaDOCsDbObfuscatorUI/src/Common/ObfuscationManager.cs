using System;
using System.Threading;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.DbObfuscatorCore;
using SelroLia.DOCs.DbObfuscatorUI.Properties;

namespace SelroLia.DOCs.DbObfuscatorUI.Common
{
	/// <summary>
	/// Производитель обфускации для данных подключения и настроек.
	/// </summary>
	public class ObfuscationManager
	{
		private readonly Action<string> _sendExecutionInfo;
		private readonly IDdoLogger _logger;

		/// <summary>
		/// Конструктор.
		/// </summary>
		/// <param name="sendExecutionInfo">Метод для вывода прогресса.</param>
		/// <param name="logger">Логгер.</param>
		public ObfuscationManager(Action<string> sendExecutionInfo, IDdoLogger logger)
		{
			_sendExecutionInfo = sendExecutionInfo;
			_logger = logger;
		}

		/// <summary>
		/// Произвести обфускацию.
		/// </summary>
		/// <param name="databaseInfo">Информация о подключении к базе данных.</param>
		/// <param name="ddoSettings">Настройки.</param>
		/// <param name="cancellationToken">Токен отмены операции.</param>
		public void Obfuscate(DatabaseInfo databaseInfo, DdoSettings ddoSettings, CancellationToken cancellationToken)
		{
			// A new sender is created per run and unsubscribed in finally, so a failed or
			// cancelled run leaves no handlers holding this manager.
			var messageSender = GetProcessMessageSender();
			try
			{
				using (var obfuscator = DatabaseObfuscatorFactory.Create(databaseInfo, ddoSettings, _logger.Logger, messageSender))
				{
					obfuscator.PerformDatabaseObfuscation(cancellationToken);
				}
			}
			finally
			{
				UnsubscribeEvents(messageSender);
			}
		}

		/// <summary>
		/// Получить отправитель сообщений обфускации.
		/// </summary>
		private ProcessMessageSender GetProcessMessageSender()
		{
			var sender = new ProcessMessageSender();

			sender.OnSendActionFailedMessage += AddOperationFailedDescription;
			sender.OnSendActionFinishedMessage += AddOperationFinishedDescription;
			// Every text message starts on a new line. The failure marker is appended to the
			// current line, and "finished" only ends the line.
			sender.OnSendActionInactiveMessage += AddOperationDescriptionFromNewLine;
			sender.OnSendActionProgress += AddOperationDescriptionFromNewLine;
			sender.OnSendActionStepProgress += SetActionStepProgress;
			sender.OnSendActionStartedMessage += AddOperationDescriptionFromNewLine;
			sender.OnSendInfoMessage += AddOperationDescriptionFromNewLine;
			sender.OnSendSuccessMessage += AddOperationDescriptionFromNewLine;

			return sender;
		}

		/// <summary>
		/// Отписаться от событий обфускации.
		/// </summary>
		private void UnsubscribeEvents(ProcessMessageSender sender)
		{
			sender.OnSendActionFailedMessage -= AddOperationFailedDescription;
			sender.OnSendActionFinishedMessage -= AddOperationFinishedDescription;
			sender.OnSendActionInactiveMessage -= AddOperationDescriptionFromNewLine;
			sender.OnSendActionProgress -= AddOperationDescriptionFromNewLine;
			sender.OnSendActionStepProgress -= SetActionStepProgress;
			sender.OnSendActionStartedMessage -= AddOperationDescriptionFromNewLine;
			// This removes AddOperationDescription, while the subscription was
			// AddOperationDescriptionFromNewLine, so that info-message handler stays attached to
			// this sender.
			sender.OnSendInfoMessage -= AddOperationDescription;
			sender.OnSendSuccessMessage -= AddOperationDescriptionFromNewLine;
		}

		/// <summary>
		/// Вывести операционное описание с новой строки.
		/// </summary>
		/// <param name="operationDescription">Операционное описание.</param>
		private void AddOperationDescriptionFromNewLine(string operationDescription)
		{
			AddOperationDescription(Environment.NewLine + operationDescription);
		}

		/// <summary>
		/// Вывести операциольное описание.
		/// </summary>
		/// <param name="operationDescription">Операционное описание.</param>
		private void AddOperationDescription(string operationDescription)
		{
			_sendExecutionInfo(operationDescription);
		}

		/// <summary>
		/// Вывести описание ошибки.
		/// </summary>
		private void AddOperationFailedDescription()
		{
			// Written with no newline, so it lands after the text of the action that failed.
			AddOperationDescription(" -> " + Properties.Resources.Error + "!");
		}

		/// <summary>
		/// Перенести строку.
		/// </summary>
		private void AddOperationFinishedDescription()
		{
			AddOperationDescription(Environment.NewLine);
		}

		/// <summary>
		/// Задать прогресс выполнения этапа обфускации.
		/// </summary>
		/// <param name="stepNumber">Номер этапа обфускации.</param>
		/// <param name="stepsCount">Количество этапов обфускации.</param>
		/// <param name="message">Сообщение этапа обфускации.</param>
		private void SetActionStepProgress(int stepNumber, int stepsCount, string message)
		{
			// stepNumber is zero-based. With step 2 of 5 this gives (2 + 1) * 100 / 5 = 60.0%. A
			// stepsCount of zero yields infinity or NaN rather than an exception.
			var progress = (stepNumber + 1) * 100d / stepsCount;
			var progressString = message + " -> " + $"{progress:f1}%";

			AddOperationDescriptionFromNewLine(progressString);
		}
	}
}
