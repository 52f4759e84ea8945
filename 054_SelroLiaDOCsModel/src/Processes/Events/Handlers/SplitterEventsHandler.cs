/*
 * Implements the enter and exit handlers for the Splitter process state, which does no work of its
 * own. Enter raises the plain enter event and, unless that event reports failure, begins the exit
 * at once. Exit updates local variables, next objects and comments, calls Unregister and raises
 * the exit event; if the event succeeds, it applies changes and follows the transitions.
 */
using SelroLia.DOCs.Model.Classes;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Signatures;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    /// <summary>
    /// Класс обработчика событий этапа "Распределить".
    /// </summary>
    internal sealed class SplitterEventsHandler : ProcessSystemEventHandlerProviderItem
    {
        #region Private constants

        private const string _enterEventHandlerName = "\"Splitter\" state \"Enter\" event handler";
        private const string _exitEventHandlerName = "\"Splitter\" state \"Exit\" event handler";

        #endregion

        #region ProcessEventHandlerProviderItem

        /// <summary>
        /// Зарегистрировать обработчики этих событий.
        /// </summary>
        protected override void RegisterDelegates()
        {
            // Both handlers are bound to the Splitter state type key.
            Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.Splitter);
            Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.Splitter);
        }

        #endregion

        #region Обработчики событий

        /// <summary>
        /// Вход в этап.
        /// </summary>
        /// <param name="context">Контекст события.</param>
        /// <param name="data">Данные для этапа.</param>
        public void Enter(EventContext context, StateContextData data)
        {
            Register();

            // If the plain enter event fails, the state stays entered and its exit does not begin.
            if (!context.ProvideMacroExit(() => ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterPlainStateEvent, context, false, true)))
                return;

            context.ExitBegin(data);
        }

        /// <summary>
        /// Выход из этапа.
        /// </summary>
        /// <param name="context">Контекст события.</param>
        /// <param name="data">Данные для этапа.</param>
        public void Exit(EventContext context, ExitStateContextData data)
        {
            UpdateLocalVariables(true);
            SetNextObjects(true);
            UpdateComments(true);

            Unregister(true);

            // If the exit event reports failure, changes are not applied and no transition runs.
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context, false, true))
                return;

            ApplyChanges(data);
            data.ActiveAction.GoTransitions(data);
        }

        #endregion
    }
}
