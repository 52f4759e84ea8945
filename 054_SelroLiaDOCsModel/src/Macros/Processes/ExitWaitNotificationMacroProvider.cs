using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	/// <summary>
	/// Класс, предоставляющий функции и свойства, используемые в макросах состояния выхода из состояния процесса "Ожидание уведомления".
	/// </summary>
	public abstract class ExitWaitNotificationMacroProvider : ExitUserStateMacroProvider
	{
		/// <summary>
		/// Requires ExitWaitNotificationContextData; the user-state check alone would pass a wider
		/// type.
		/// </summary>
		protected ExitWaitNotificationMacroProvider(EventContext context)
			: base(context)
		{
			if (Data == null)
				throw new InvalidOperationException("Invalid context data type");
		}

		/// <summary>Источник данных контекста выполнения перехода из состояния "Ожидание уведомления". Все свойства этого класса доступны на сервере, на клиенте - только те для которых установлен Client = true.</summary>
		public ExitWaitNotificationContextData Data => GetData<ExitWaitNotificationContextData>();

		/// <summary>
		/// Комментарий, введенный по кнопке "Прочитано" на закладке уведомлений в почтовом клиенте.
		/// </summary>
		[Info(Language.EN)]
		public string Comment => Data.Comment;
		/// <summary>
		/// Комментарий, введенный по кнопке "Прочитано" на закладке уведомлений в почтовом клиенте.
		/// </summary>
		[Info(Language.RU, Key = "Comment")]
		public string Комментарий => Comment;
	}
}
