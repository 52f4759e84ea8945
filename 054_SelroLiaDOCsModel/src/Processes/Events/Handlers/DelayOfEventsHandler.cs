/*
 * Handles the enter and exit events of a state that delays the process. On enter it raises the
 * enter-state event, then calculates an end time from the state's Duration field and Calendar
 * relation. That time becomes the action's planned end time and is passed to the state's exit.
 * Exit updates local variables and comments, unregisters, raises the exit-state event and, if that
 * returns true, applies changes and follows the transitions.
 */
namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    using System;

    using Model.Processes.Events.Contexts;
    using Model.Processes.Events.Contexts.Data;
    using Model.Processes.Objects;
    using Model.References.Procedures;

    internal sealed class DelayOfEventsHandler : ProcessSystemEventHandlerProviderItem
    {
        private const string _enterEventHandlerName = "\"Delay of ...\" state \"Enter\" event handler";

        private const string _exitEventHandlerName = "\"Delay of ...\" state \"Exit\" event handler";

        /// <summary>
        /// Регистрация обработчиков системных событий
        /// </summary>
        protected override void RegisterDelegates()
        {
            Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.DelayOf);
            Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.DelayOf);
        }

        /// <summary>
        /// Обработчик входящего системного события "Enter" состояния "Задержка на ..."
        /// </summary>
        public void Enter(EventContext context, StateContextData data)
        {
            Register();
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context))
            {
                return;
            }
            var state = (DelayOfObject)context.ReferenceObject;
            DateTime result;
            DateTime? calendarDateTime = ProcessNativeManager.CalculateDuration(context, state, DelayOfObject.Fields.Duration, DelayOfObject.Relations.Calendar, false);
            // When no time can be calculated, the current time is used, so the delay ends at once.
            result = calendarDateTime.HasValue ? calendarDateTime.GetValueOrDefault() : DateTime.Now;
            EventsManager.Duration.ChangePlanEndTime(data, result);

            // The state exits with the computed time rather than with a list of transitions.
            state.Exit(data.ActiveAction, result);
        }

        /// <summary>
        /// Обработчик входящего системного события "Exit" состояния "Задержка на ..."
        /// </summary>
        public void Exit(EventContext context, ExitStateContextData data)
        {
            // If the exit event returns false, the updates made here still stand but changes are
            // not applied and no transition is followed.
            UpdateLocalVariables();
            UpdateComments();
            Unregister();
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context))
            {
                return;
            }
            ApplyChanges(data);
            data.ActiveAction.GoTransitions(data);
        }
    }
}
