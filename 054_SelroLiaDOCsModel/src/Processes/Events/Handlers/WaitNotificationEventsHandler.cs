/*
 * Handles entry into and exit from a "wait notification" state. Enter registers the state, raises
 * the enter-state event and, if that succeeds, starts a duration timer from the state's duration
 * and calendar. Exit checks that the state is executing, updates variables, objects, users and
 * comments, and unregisters. It then records the executor for each transition, raises the
 * exit-state event, applies changes and runs transitions. No state locks are taken here.
 */
using System;

using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    internal sealed class WaitNotificationEventsHandler : ProcessSystemEventHandlerProviderItem
    {
        #region Поля

        private const string _enterEventHandlerName = "\"Wait notification\" state \"Enter\" event handler";
        private const string _exitEventHandlerName = "\"Wait notification\" state \"Exit\" event handler";

        #endregion

        #region Методы

        #region Переопределённые

        /// <inheritdoc/>
        protected override void RegisterDelegates()
        {
            Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.WaitNotification);
            Register<EventContext, ExitWaitNotificationContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.WaitNotification);
        }

        #endregion

        #region Процедуры

        /// <summary>
        /// Событие на вход в состояние
        /// </summary>
        /// <param name="context">Контекст события (состояние, активное действие, текущее состояние процесса)</param>
        /// <param name="data">Данные</param>
        public void Enter(EventContext context, StateContextData data)
        {
            Register();

            // The start time is taken only after the enter-state event succeeds; a failed event
            // leaves the state registered without a duration timer.
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context, false, true))
            {
                return;
            }

            var currentDateTime = DateTime.Now;

            var state = (WaitNotificationObject)data.State;
            var timeOutPoint = ProcessNativeManager.CalculateDuration(context, state, WaitNotificationObject.Fields.Duration, WaitNotificationObject.Relations.Calendar, false);

            EventsManager.Duration.Register(data, currentDateTime, timeOutPoint);
        }

        /// <summary>
        /// Событие на выход из состояния
        /// </summary>
        /// <param name="context">Контекст события (состояние, активное действие, текущее состояние процесса)</param>
        /// <param name="data">Данные</param>
        public void Exit(EventContext context, ExitWaitNotificationContextData data)
        {
            if (!CheckExecuting())
            {
                return;
            }

            UpdateVariables();
            UpdateLocalVariables(true);
            SetNextObjects(true);
            SetNextUsers();
            UpdateComments(true);

            // Unregistration happens before the exit event is raised, so a failed exit event
            // returns with the state already unregistered.
            Unregister(true);

            // One executor record is written per transition GUID; with an empty list none is
            // written.
            foreach (var transitionGuid in data.TransitionGuids)
            {
                EventsManager.Executors.Register(context.Connection, data.ProcessGuid, data.ExecutorGuid, data.StateGuid, transitionGuid);
            }

            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context, false, true))
            {
                return;
            }

            ApplyChanges(data);
            data.ActiveAction.GoTransitions(data);
        }

        #endregion

        #endregion
    }
}
