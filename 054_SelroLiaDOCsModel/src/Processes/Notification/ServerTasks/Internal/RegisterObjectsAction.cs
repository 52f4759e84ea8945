namespace SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Internal
{
    #region Using Directives

    using System;
    using System.Xml.Serialization;

    using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
    using SelroLia.DOCs.Model.Processes.Events;

    #endregion

    /// <summary>
    /// Server task that registers the next objects of the active action of a process.
    /// </summary>
    [Serializable]
    public class RegisterObjectsAction : ProcessesTaskAction
    {
        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса RegisterObjectsAction.
        /// </summary>
        public RegisterObjectsAction()
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса RegisterObjectsAction.
        /// </summary>
        /// <param name="data">Данные задачи.</param>
        public RegisterObjectsAction(RegisterObjectsActionData data)
            : base(data)
        {
        }
        #endregion

        public override string Name => Resources.Strings.Texts.RegistrationObjectsOfBusinessProcessText;

        #region Свойства

        /// <summary>
        /// Возвращает данные задачи.
        /// </summary>
        [XmlIgnore]
        public new RegisterObjectsActionData Data => (RegisterObjectsActionData)base.Data;
        #endregion

        #region Переопределение методов

        /// <summary>
        /// Указывает на то, что задача <see cref="RegisterObjectsAction"/> должна выполняться
        /// вне связанной с объектом ссылки транзакции.
        /// </summary>
        internal sealed override bool IsSystem => true;

        /// <summary>
        /// Возвращает значение, указывающее, что задачи <see cref="RegisterObjectsAction"/> должна выполняться перед
        /// задачами типа, обрабатывающими заблокированные объекты или процессы.
        /// </summary>
        internal sealed override bool IsNeedBlock => true;

        /// <summary>
        /// Обрабатывает приостановку процесса, возвращает признак того, что задача
        /// <see cref="RegisterObjectsAction"/> должна выполняться в методе <see cref="ITaskAction.Execute"/>.
        /// </summary>
        /// <returns>Признак того, что задача <see cref="RegisterObjectsAction"/> должна выполняться
        /// в методе <see cref="ITaskAction.Execute"/>.</returns>
        protected override (bool success, string errorText) OnProcessPausedExecuting() => Executing();

        /// <summary>
        /// Обрабатывает завершение процесса, возвращает признак того, что задача
        /// <see cref="RegisterObjectsAction"/> должна выполняться в методе <see cref="ITaskAction.Execute"/>.
        /// </summary>
        /// <returns>Признак того, что задача <see cref="RegisterObjectsAction"/> должна выполняться
        /// в методе <see cref="ITaskAction.Execute"/>.</returns>
        protected override (bool success, string errorText) OnProcessCompletedExecuting() => Executing();

        /// <summary>
        /// Обрабатывает прерывание процесса, возвращает признак того, что задача
        /// <see cref="RegisterObjectsAction"/> должна выполняться в методе <see cref="ITaskAction.Execute"/>.
        /// </summary>
        /// <returns>Признак того, что задача <see cref="RegisterObjectsAction"/> должна выполняться
        /// в методе <see cref="ITaskAction.Execute"/>.</returns>
        protected override (bool success, string errorText) OnProcessTerminatedExecuting() => Executing();

        /// <summary>
        /// Выполняет регистрацию объектов.
        /// </summary>
        protected override (bool success, string errorText) Executing()
        {
            // Runs in every process state, including paused, completed and terminated, since all
            // handlers call Executing.
            EventsManager.Objects.Set(Data.Process, Data.ActiveAction, Data.NextObjects, true);
            return (true, null);

        }
        #endregion
    }
}
