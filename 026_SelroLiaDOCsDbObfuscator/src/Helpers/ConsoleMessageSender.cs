using System;
using Autofac;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.DbObfuscatorCore.Classes;
using SelroLia.DOCs.Server.Common;

namespace SelroLia.DOCs.DbObfuscator.Helpers
{
	public class ConsoleMessageSender : IConsoleActionsOutput, IProcessMessageSender
	{
		/// <summary>
		/// Four-space indent placed in front of started and inactive action messages.
		/// </summary>
		private readonly string _offset = new string(' ', 4);
		private readonly ConsoleCommons.Helpers.OutputHelper _outputHelper = DI.Container.Resolve<ConsoleCommons.Helpers.OutputHelper>();
		/// <summary>
		/// Only the most recent cursor is kept. When no handler is attached, the invocation yields
		/// null, and that null is what gets passed on later.
		/// </summary>
		private object _processCursor;
		private object _progressCursor;

		/// <summary>
		/// Set from outside when output is subscribed; DdoEngine invokes and then clears it after
		/// the run.
		/// </summary>
		public Action UnsubscribeOutput { get; set; }

		#region События обратной связи

		/// <summary>
		/// Оповещение о неактивном действии
		/// </summary>
		public event OnActionInactiveDelegate OnActionInactiveEventHandler;

		/// <summary>
		/// Оповещение о запуске выполняемого действия
		/// </summary>
		public event OnActionStartedDelegate OnActionStartedEventHandler;

		/// <summary>
		/// Оповещение об отображении выполнения действия
		/// </summary>
		public event OnActionShowProgressDelegate OnActionShowProgressEventHandler;

		/// <summary>
		/// Оповещение о скрытии выполнения действия
		/// </summary>
		public event OnActionHideProgressDelegate OnActionHideProgressEventHandler;

		/// <summary>
		/// Оповещение об успешном завершении действия
		/// </summary>
		public event OnActionFinishedDelegate OnActionFinishedEventHandler;

		/// <summary>
		/// Оповещение о неуспешном завершении действия
		/// </summary>
		public event OnActionFailedDelegate OnActionFailedEventHandler;

		#endregion

		#region IConsoleActionsOutput

		public void SendActionStartedMessage(string message)
		{
			_processCursor = OnActionStartedEventHandler?.Invoke(this, _offset + message);
		}

		public void SendActionFinishedMessage()
		{
			OnActionFinishedEventHandler?.Invoke(this, _processCursor);
		}

		public void SendActionFailedMessage()
		{
			OnActionFailedEventHandler?.Invoke(this, _processCursor);
		}

		public void SendActionInactiveMessage(string message)
		{
			OnActionInactiveEventHandler?.Invoke(this, _offset + message);
		}

		public void SendActionProgress(string message)
		{
			// Uses fixed arguments and a format without the square brackets that the stepped
			// overload adds.
			var progressBar = ConsoleHelper.CreateProgressBar(0, 1, 1, "{0}{1}", '■', ' ');
			_progressCursor = OnActionShowProgressEventHandler?.Invoke(this, progressBar, message);
		}

		public void SendActionProgress(int stepNumber, int stepsCount, string message)
		{
			// Raises the same event as the message-only overload, and the newest call overwrites
			// _progressCursor.
			var progressBar = ConsoleHelper.CreateProgressBar(stepNumber, stepsCount, 10, "[{0}{1}]", '■', ' ');
			_progressCursor = OnActionShowProgressEventHandler?.Invoke(this, progressBar, message);
		}

		public void SendActionProgressComplete()
		{
			OnActionHideProgressEventHandler?.Invoke(this, _progressCursor);
		}

		#endregion

		#region IProcessMessageSender

		public void SendInfoMessage(string message)
		{
			_outputHelper.WriteInfo(message, ConsoleColor.White);
		}

		public void SendSuccessMessage(string message)
		{
			_outputHelper.WriteLn(message, ConsoleColor.Green);
		}

		#endregion
	}
}
