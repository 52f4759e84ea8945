using System;

using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Mail;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;

namespace SelroLia.DOCs.Model.Processes.Mail
{
    /// <summary>
    /// Представляет задачу, которая запускает подпроцесс.
    /// </summary>
    public class RunSubprocessMailTask : ProcessMailTask, ISupportRunSubprocessTask
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RunSubprocessMailTask"/>.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        public RunSubprocessMailTask(ServerConnection connection)
            : base(connection)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="RunSubprocessMailTask"/>.
        /// </summary>
        /// <param name="account">Почтовая учетная запись пользователя Моделей данных.</param>
        /// <param name="taskData">Данные о задаче.</param>
        public RunSubprocessMailTask(DOCsAccount account, object taskData)
            : base(account, taskData)
        {
        }

        /// <summary>
        /// Возвращает тип принятия задачи.
        /// </summary>
        public override MailTaskAcceptType AcceptType => To.Count == 1 ? MailTaskAcceptType.Auto : MailTaskAcceptType.FirstExecutor;

        /// <summary>
        /// Если <c>True</c>, задача будет завершена только по факту перехода
        /// в состояние, от которого исходит дуга, ведущая к состоянию, равному
        /// состоянию задачи; иначе, <c>False</c>.
        /// </summary>
        protected override bool IsAlwaysCompleteTask => true;

        /// <summary>
        /// Возвращает значение, указывающее, сохранять ли пользователя, который выполнил задачу, исполнителем процесса.
        /// </summary>
        protected override bool SaveSingleExecutor => false;

        /// <summary>
        /// Выполняет процедуру завершения задачи по запуску подпроцесса.
        /// </summary>
        /// <param name="context">Контекст запуска подпроцесса.</param>
        /// <returns>
        /// <c>True</c>, если задача была успешно завершена; иначе, <c>False</c>.
        /// </returns>
        public bool Complete(CreateProcessContext context)
        {
            // Validation runs before the subprocess is started, so a task that cannot be completed
            // never starts one.
            if (context is null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (!ValidateComplete(true))
            {
                return false;
            }

            // The task is closed only after the subprocess started; if it fails, the task stays
            // open.
            if (!EventHandlerHelper.RunSubprocess(Data, context))
            {
                return false;
            }

            // With IsAlwaysCompleteTask true the task is closed here directly, and no exit is sent
            // from this path.
            return base.Complete(string.Empty, null);
        }
    }
}
