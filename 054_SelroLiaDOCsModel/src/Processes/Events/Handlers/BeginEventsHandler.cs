using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
	internal sealed class BeginEventsHandler : ProcessSystemEventHandlerProviderItem
	{
		#region private fields
		/// <summary>
		/// Имя обработчика начала процесса.
		/// </summary>
		private const string _enterHandlerName = "\"Begin\" state \"Enter\" event handler";

		/// <summary>
		/// Имя обработчика выхода из состояния "Начало".
		/// </summary>
		private const string _exitHandlerName = "\"Begin\" state \"Exit\" event handler";
		#endregion

		#region public methods
		/// <summary>
		/// Регистрация обработчиков входа и выхода из состояния "Начало".
		/// </summary>
		protected override void RegisterDelegates()
		{
			Register<EventContext, StateContextData>(Enter, _enterHandlerName, StateTypes.Keys.Begin);
			Register<EventContext, ExitStateContextData>(Exit, _exitHandlerName, StateTypes.Keys.Begin);
		}

		/// <summary>
		/// Обработка входа в состояние "Начало".
		/// </summary>
		/// <param name="context"> Объект взаимодействия с контекстом события. </param>
		/// <param name="data"> Данные о состоянии процесса потока. </param>
		public void Enter(EventContext context, StateContextData data)
		{
			Register();

			// Entry can be ended by a macro or by a subscriber of the enter event; then the
			// process is not moved past the start step.
			if(!context.ProvideMacroExit(delegate
			{
				return ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterPlainStateEvent, context);
			}))
			{
				return;
			}

			// The start step holds no work, so the process leaves it right after entry.
			context.ExitBegin(data);
		}
		#endregion

		#region public methods
		/// <summary>
		/// Обработка выхода из состояния процесса "Начало".
		/// </summary>
		/// <param name="context"> Объект взаимодействия с контекстом события. </param>
		/// <param name="data"> Данные о состоянии процесса потока. </param>
		public void Exit(EventContext context, ExitStateContextData data)
		{
			// Each update step is called with true, unlike the agreement exit, which calls the
			// same steps with no argument.
			UpdateLocalVariables(true);
			SetNextObjects(true);
			UpdateComments(true);
			Unregister(true);

			// Changes are applied and transitions followed only if no exit-event subscriber
			// cancels.
			if(!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context))
				return;

			ApplyChanges(data);
			data.ActiveAction.GoTransitions(data);
		}
		#endregion
	}
}
