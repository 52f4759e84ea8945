using System;

using SelroLia.DOCs.Model.Macros.ObjectModel;
using SelroLia.DOCs.Model.Macros.ObjectModel.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;

using SelroLia.DOCs.Model.Macros.ObjectModel.Types;

namespace SelroLia.DOCs.Model.Macros.Processes
{
	/// <summary>
	/// Класс, предоставляющий функции и свойства, используемые в макросах состояния выхода вызывающего субпроцеса процесса из работ в дочернем процессе.
	/// </summary>
	public abstract class ExitProcessInitiationMacroProvider : ExitStateMacroProvider
	{
		/// <summary>
		/// Checks that the context holds ExitProcessInitiationContextData; the base check covers
		/// only the wider ExitStateContextData.
		/// </summary>
		protected ExitProcessInitiationMacroProvider(EventContext context)
			: base(context)
		{
			if (Data == null)
				throw new InvalidOperationException("Invalid context data type");
		}

		/// <summary>Источник данных контекста выполнения перехода к состояния процесса выполняющего инициацию дочернего процесса. Все свойства этого класса доступны на сервере, на клиенте - только те для которых установлен Client = true.</summary>
		public ExitProcessInitiationContextData Data => GetData<ExitProcessInitiationContextData>();

		/// <summary>
		/// Created on first use and then reused, so ChildVariables and ДочерниеПеременные return
		/// the same accessor.
		/// </summary>
		private ProcessVariableAccessor _childVariables;
		/// <summary>Переменная дочерней процедуры.</summary>
		[Info(Language.EN, "Variable of child procedure", "ChildVariables[\"variableName\"]")]
		[RegisterProperty(Type = PropertyType.ChildVariable)]
		public ProcessVariableAccessor ChildVariables => _childVariables ?? (_childVariables = Data.CreateProxyChildVariables(ProcessVariableAccessor.CreateInstance, Context));
		/// <summary>Переменная дочерней процедуры.</summary>
		[Info(Language.RU, "Переменная дочерней процедуры", "ДочерниеПеременные[\"имяПеременной\"]", Key = "ChildVariables")]
		public ProcessVariableAccessor ДочерниеПеременные => ChildVariables;
	}
}
