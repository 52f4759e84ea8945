using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	/// <summary>
	/// Класс, предоставляющий функции и свойства, используемые в макросах состояния выхода из состояния процесса "Ожидание исполнения".
	/// </summary>
	public abstract class ExitWaitStateMacroProvider : ExitUserStateMacroProvider
	{
		/// <summary>
		/// Requires ExitWaitActionContextData, narrower than the data checked by the base
		/// constructors.
		/// </summary>
		protected ExitWaitStateMacroProvider(EventContext context)
			: base(context)
		{
			if (Data == null)
				throw new InvalidOperationException("Invalid context data type");
		}

		/// <summary>Источник данных контекста выполнения перехода из состояния процесса "Ожидание исполнения". Все свойства этого класса доступны на сервере, на клиенте - только те для которых установлен Client = true.</summary>
		public ExitWaitActionContextData Data => GetData<ExitWaitActionContextData>();

		/// <summary>
		/// Комментарий, введенный при снятии отметки о выполнении в состоянии процесса в котором сейчас находится пользователь.
		/// </summary>
		[Info(Language.EN)]
		public string Comment => Data.Comment;
		/// <summary>
		/// Комментарий.
		/// </summary>
		[Info(Language.RU, Key = "Comment")]
		public string Комментарий => Comment;
	}
}
