using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Mail
{
    /// <summary>
    /// Представляет задачу почтовой системы, связанную с выполнением работы бизнес-процесса.
    /// </summary>
    public class WorkMailTask : ProcessMailTask
    {
        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="WorkMailTask"/>.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        public WorkMailTask(ServerConnection connection)
            : base(connection)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="WorkMailTask"/>.
        /// </summary>
        /// <param name="account">Почтовая учетная запись пользователя Моделей данных.</param>
        /// <param name="taskData">Данные о задаче.</param>
        public WorkMailTask(DOCsAccount account, object taskData)
            : base(account, taskData)
        {
        }

        /// <summary>
        /// Возвращает значение, указывающее, можно ли инициировать переход по отклоняющему решению.
        /// </summary>
        public override bool CanReject => CanAccept && Data.GetCancelBranch() != null;

        /// <summary>
        /// Возвращает тип принятия задачи.
        /// </summary>
        public override MailTaskAcceptType AcceptType
        {
            get
            {
                // Automatic accept needs one recipient and a work state without a custom accept;
                // no state, or several recipients, means manual.
                if (To.Count == 1)
                {
                    WorkObject state = Data.State as WorkObject;

                    if (state != null && !state.CustomAccept)
                    {
                        return MailTaskAcceptType.Auto;
                    }
                }

                return MailTaskAcceptType.FirstExecutor;
            }
        }
    }
}
