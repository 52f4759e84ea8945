namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    using System;
    using Contexts;
    using Contexts.Data;
    using Objects;
    using Resources;
    using SelroLia.DOCs.Model.References.Procedures;

    // ReSharper disable once ClassNeverInstantiated.Global
    // Вызывается с помощью Reflection через метод Register
    internal sealed class TransitionEventsHandler : ProcessSystemEventHandlerProviderItem
    {
        #region ProcessSystemEventHandlerProviderItem'3

        /// <summary>
        /// Регистрирует обработчики событий перехода
        /// </summary>
        protected override void RegisterDelegates()
        {
            Register<EventContext, TransitionContextData>(Do, _doEventHandlerName, BranchClasses.Branch);
        }

        #endregion

        #region Branch's event handlers

        private const string _doEventHandlerName = "Transition \"Do\" event handler";

        /// <summary>
        /// Обработчик события перехода до состояния (на уровне сервера)
        /// </summary>
        /// <param name="context">
        /// Контекст события
        /// </param>
        /// <param name="data">
        /// Дополнительные данные контекста
        /// </param>
        public void Do(EventContext context, TransitionContextData data)
        {
            // Changing the step type is locked per process and active action, so concurrent
            // transitions of the same step do not interleave here.
            lock (ProcessStateLocker.GetLockObject(data.ProcessGuid, data.ActiveActionGuid))
            {
                data.ActiveAction.ChangeStepTypeToBranch(data.TransitionGuid);
            }

            #region Проверка на исключения

            // This check runs after the step type has already been changed; registration
            // exceptions stop the transition with an exception.
            if (ExceptionManager.HasExceptions)
            {
                throw new InvalidOperationException(Resources.Strings.Texts.StateHandlerRegistrationException);
            }

            #endregion

            // When the branch-do event returns false, the target state is not entered and the
            // process stops on this transition.
            if (!ProcessEventContext.RaiseEvent(ProcessEventsProvider.BranchDoEvent, context, false, true))
            {
                return;
            }

            // Вход в состояние
            data.TargetState.Enter(data.ActiveAction, data.TransitionGuid);
        }

        #endregion
    }
}
