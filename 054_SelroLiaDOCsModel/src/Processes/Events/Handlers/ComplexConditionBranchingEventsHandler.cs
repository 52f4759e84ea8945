using System;
using System.Linq;

using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    /// <summary>
    /// Класс, предоставляющий методы обратных вызовов для события "Ветвление по составному условию".
    /// </summary>
    internal sealed class ComplexConditionBranchingEventsHandler : ProcessSystemEventHandlerProviderItem
    {
        /// <summary>
        /// Names under which the enter and exit delegates are registered for the complex-condition
        /// branching state type.
        /// </summary>
        private const string _enterEventHandlerName = "\"Complex condition branching\" state \"Enter\" event handler";
        private const string _exitEventHandlerName = "\"Complex condition branching\" state \"Exit\" event handler";

        /// <inheritdoc />
        protected override void RegisterDelegates()
        {
            Register<EventContext, StateContextData>(Enter, _enterEventHandlerName, StateTypes.Keys.ComplexConditionBranching);
            Register<EventContext, ExitStateContextData>(Exit, _exitEventHandlerName, StateTypes.Keys.ComplexConditionBranching);
        }

        #region Обработчик события входа в состояние "Ветвление по составному условию"
        /// <summary>
        /// Метод-обработчик события входа в состояние "Ветвление по составному условию".
        /// </summary>
        /// <param name="context">Контекст события процесса.</param>
        /// <param name="data">Данные контекста входа в состояние.</param>
        public void Enter(EventContext context, StateContextData data)
        {
            Register();

            // Генерация события входа в состояние "Ветвление по составному условию"
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.EnterStateEvent, context, false))
            {
                // Завершить шаг
                return;
            }

            ComplexConditionBranchingObject state = (ComplexConditionBranchingObject)data.State;

            Macro macro = context.GetToOneValue<Macro>(state, ComplexConditionBranchingObject.Relations.Macro);
            string entryPoint = context.GetValue<string>(state, ComplexConditionBranchingObject.Fields.EntryPoint);
            // Only a boolean true counts as true; null or any non-boolean result takes the false
            // branch.
            object value = macro.Run(context, entryPoint);

            bool expressionValue = value is bool b && b;
            // A true result takes the default branch; Guid.Empty when none is set.
            Guid transitionGuid = context.GetValue(state, ComplexConditionBranchingObject.Fields.DefaultBranch, Guid.Empty);
            // Если выражение ложно, выбрать ветку, отличную от ветки по умолчанию
            if (!expressionValue)
            {
                // When false, the first branch other than the default is taken; with three or more
                // branches, the later ones are never chosen here.
                BranchObject branch = state.StateBranches.FirstOrDefault(b => b.Guid != transitionGuid);
                transitionGuid = branch?.Guid ?? Guid.Empty;
            }

            // An empty Guid passes null, leaving the branch choice to state.Exit.
            state.Exit(data.ActiveAction, transitionGuid == Guid.Empty ? null : new Guid[] { transitionGuid });            
        }
        #endregion

        #region Обработчик события выхода из состояния "Ветвление по составному условию"
        /// <summary>
        /// Метод-обработчик события выхода из состояния "Ветвление по составному условию".
        /// </summary>
        /// <param name="context">Контекст события процесса.</param>
        /// <param name="data">Данные контекста выхода из состояния.</param>
        public void Exit(EventContext context, ExitStateContextData data)
        {
            UpdateLocalVariables();
            UpdateComments();

            Unregister();

            // Генерация события выхода из состояния "Ветвление по составному условию" 
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.ExitStateEvent, context, false))
            {
                // Завершить шаг
                return;
            }

            // Changes are applied only if the exit event was not cancelled.
            ApplyChanges(data);

            data.ActiveAction.GoTransitions(data);
        }
        #endregion
    }
}
