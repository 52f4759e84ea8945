using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Contexts;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	/// <summary>
	/// Класс, предоставляющий функции и свойства, используемые в макросах выхода из состояния процесса с выполнением работ.
	/// </summary>
	public abstract class ExitWorkStateMacroProvider : ExitUserStateMacroProvider
	{
		/// <summary>
		/// No own check: Data is the inherited ExitUserStateContextData, already validated by the
		/// base constructor.
		/// </summary>
		protected ExitWorkStateMacroProvider(EventContext context)
			: base(context)
		{
		}

		/// <summary>
		/// Показывает, что выполнение работ в рамках задания в состоянии процесса из которого осуществлен выход завершит это задание.
		/// </summary>
		[Info(Language.EN, "If completes the task")]
		public bool IsCompleteTask => Data.IsCompleteTask;
		/// <summary>
		/// Завершает ли задание.
		/// </summary>
		[Info(Language.RU, "Завершает ли задание", Key = "IsCompleteTask")]
		public bool ЗавершаетЛиЗадание => IsCompleteTask;
	}
}
