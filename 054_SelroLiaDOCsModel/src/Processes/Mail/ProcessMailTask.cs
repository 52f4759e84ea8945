using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Events;
using SelroLia.DOCs.Model.Licensing;
using SelroLia.DOCs.Model.Mail;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ActiveActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Dispatching;
using SelroLia.DOCs.Model.Processes.Events;
using SelroLia.DOCs.Model.Processes.Events.Subscribers;
using SelroLia.DOCs.Model.Processes.Mail.Data;
using SelroLia.DOCs.Model.Processes.Mail.Extensions;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Interfaces;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Model.Processes.Variables;

using Strings = SelroLia.DOCs.Resources.Strings;
using Texts = SelroLia.DOCs.Model.Processes.Resources.Strings.Texts;

namespace SelroLia.DOCs.Model.Processes.Mail
{
    /// <summary>
    /// Представляет задачу почтовой системы, связанную с выполнением процесса.
    /// </summary>
    public abstract class ProcessMailTask : MailTask, ISupportTask
    {
        /// <summary>
        /// Set only through SetReferencesStorage and passed to the data when Data is assigned, so a
        /// storage set after Data was first read does not reach that data.
        /// </summary>
        private ReferencesStorage _storage;

        /// <summary>
        /// Raw XML kept from SetData until Data is first read; it is cleared once deserialized, so
        /// the XML is parsed at most once per SetData call.
        /// </summary>
        private string _serializedData;
        private ProcessMailData _data;

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ProcessMailTask"/>.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        protected ProcessMailTask(ServerConnection connection)
            : base(connection)
        {
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ProcessMailTask"/>.
        /// </summary>
        /// <param name="account">Почтовая учетная запись пользователя Моделей данных.</param>
        /// <param name="taskData">Данные о задаче.</param>
        protected ProcessMailTask(DOCsAccount account, object taskData)
            : base(account, taskData)
        {
        }

        /// <summary>
        /// Возвращает значение, указывающее, следует ли всегда завершать задачу.
        /// </summary>
        /// <value>
        /// Если <c>True</c>, задача будет завершена только по факту перехода
        /// в состояние, от которого исходит дуга, ведущая к состоянию, равному
        /// состоянию задачи; иначе, <c>False</c>.
        /// </value>
        protected virtual bool IsAlwaysCompleteTask => false;

        /// <summary>
        /// Возвращает данные, связанные с почтовой задачей.
        /// </summary>
        public ProcessMailData Data
        {
            // Deserialization is lazy: SetData only stores the string, and the XML is read here on
            // first access.
            get
            {
                if (_data == null)
                {
                    if (_serializedData != null)
                    {
                        // Assigning through the setter instead of the field makes the new data get
                        // Initialize with this task and the current storage before anyone uses it.
                        Data = Configuration.XmlSerializerManager.Deserialize<ProcessMailData>(_serializedData, Account.Connection, true);
                        _serializedData = null;
                    }
                    // Covers both a missing string and a deserializer that yields null, so callers
                    // never get null and can test IsEmpty instead.
                    if (_data == null)
                    {
                        _data = ProcessMailData.Empty;
                    }
                }
                return _data;
            }
            internal set
            {
                _data = value;
                // Null is allowed here, and the getter then falls back to the empty data on next
                // read.
                _data?.Initialize(this, _storage);
            }
        }

        /// <summary>
        /// Возвращает значение, указывающее, можно ли приостановить задачу.
        /// </summary>
        /// <value>
        /// <c>True</c>, если задачу можно приостановить; иначе, <c>false</c>.
        /// </value>
        public override bool CanSuspend
        {
            get
            {
                // The base checks come first; the procedure can only narrow suspension further,
                // never allow what the base refuses.
                if (!base.CanSuspend)
                {
                    return false;
                }

                // With no process or no stored procedure the task stays suspendable, so a null
                // procedure means no extra restriction.
                ProcedureReferenceObject procedure = Data.Process?.StorageProcedure;
                return procedure == null || procedure.CanSuspendTasks;
            }
        }

        /// <summary>
        /// Возвращает значение, указывающее, можно ли инициировать переход по отклоняющему решению.
        /// </summary>
        public override bool CanReject => false;

        /// <summary>
        /// Возвращает значение, указывающее, следует ли использовать расширенное закрытие задачи.
        /// </summary>
        /// <remarks>
        /// Расширенное закрытие задачи расшифровывается в том, что дополнительно при выборе решения открывается диалоговое окно
        /// закрытия задачи, которое предоставляет возможность ввода переменных процесса, прекращения процесса и выбор пользователя,
        /// которому будет назначена задача.
        /// </remarks>
        protected virtual bool UseComplexExit => false;

        /// <summary>
        /// Возвращает значение, указывающее, сохранять ли пользователя, который выполнил задачу, исполнителем процесса.
        /// </summary>
        protected virtual bool SaveSingleExecutor => true;

        /// <summary>
        /// Получает список лицензий, связанных с задачей.
        /// </summary>
        /// <returns>
        /// Список лицензий.
        /// </returns>
        protected override IEnumerable<LicenseFunction> GetLicenses()
        {
            // The base licenses are passed through unchanged and the processes license is added
            // last, so process tasks always require both.
            foreach (LicenseFunction license in base.GetLicenses())
            {
                yield return license;
            }
            yield return LicenseFunction.RunProcesses;
        }

        /// <summary>
        /// Проверяет возможность изменения конечной даты задачи.
        /// </summary>
        /// <param name="throwOnError">Если <c>True</c>, выбрасывает исключение в случае возникновения ошибки.</param>
        /// <returns>
        /// <c>True</c>, если validation валидация прошла успешно; иначе, <c>False</c>.
        /// </returns>
        protected override bool ValidateChangeEndDate(bool throwOnError = true)
        {
            if (!ValidateDeleted(throwOnError))
            {
                return false;
            }

            // Once sent, only the sender may move the end date; recipients and other accounts are
            // refused.
            if (IsSent && From.UserId != Account.OwnerId)
            {
                if (throwOnError)
                {
                    throw new InvalidOperationException(Strings.Messages.ChangeSentTaskEndDateError);
                }

                return false;
            }
            return true;
        }

        /// <summary>
        /// Устанавливает хранилище ссылочных объектов.
        /// </summary>
        /// <param name="storage">
        /// Хранилище ссылочных объектов.
        /// </param>
        protected internal sealed override void SetReferencesStorage(ReferencesStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Обновляет процент выполнения задачи.
        /// </summary>
        /// <param name="percentComplete">Процент выполнения задачи.</param>
        /// <returns>
        /// Возвращает <c>True</c>, если операция завершилась успешно; иначе <c>False</c>.
        /// </returns>
        /// <exception cref="SecurityException">
        /// Пользователь не обладает правами на выполнение операции.
        /// </exception>
        public override bool UpdatePercentComplete(int percentComplete)
        {
            // The event is raised only after the base accepted the new percentage, so a rejected
            // update never notifies the process.
            if (!base.UpdatePercentComplete(percentComplete))
            {
                return false;
            }

            return EventsManager.Mail.ChangeMailTaskProgress(this);
        }

        /// <summary>
        /// Проверяет возможность редактирования списка вложений.
        /// </summary>
        /// <returns>
        /// <c>True</c>, если можно изменять список вложений; иначе, <c>False</c>.
        /// </returns>
        public bool CanEditAttachments()
        {
            if (!ValidateExecuteAccess(false))
            {
                return false;
            }

            // Attachments are editable only while the task is a draft or still in the created
            // status.
            if (!IsDraft && Status != MailTaskStatus.New)
            {
                return false;
            }

            // A state that does not implement ISupportManageAttachments places no limit; only a
            // state that does can forbid changes.
            ISupportManageAttachments state = Data.State as ISupportManageAttachments;
            if (state != null && !state.CanChangeAttachments)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Обрабатывает ошибки отправки почтового сообщения.
        /// </summary>
        /// <param name="exception">Объект, содержащий исключение, которое возникло во время отправки почтового письма.</param>
        /// <returns>
        /// Возвращает <c>True</c>, если обработчик ошибок смог восстановиться после ошибки и нужна ли попытка  
        /// повторной отправки почтового письма после восстановления; в противном случае <c>False</c>.
        /// Этот метод всегда возвращает false.
        /// </returns>
        protected override bool HandleSendEMailErrors(Exception exception)
        {
            // Send errors go to the dispatcher log and are never retried, since this always
            // returns false.
            WorkflowDispatcherLog.Write(Account.Connection, exception, false);
            return false;
        }

        /// <summary>
        /// Приостанавливает задачу.
        /// </summary>
        /// <returns>Возвращает <c>True</c>, если операция завершилась успешно; иначе <c>False</c>.</returns>
        /// <exception cref="SecurityException">
        /// Пользователь не обладает правами на выполнение операции.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Попытка приостановить задачу, статус которой не разрешает выполнить данную операцию.
        /// </exception>
        public override bool Suspend()
        {
            if (!base.Suspend())
            {
                return false;
            }

            // Suspend and Restore raise the same event, which reads the suspended flag from the
            // task itself.
            return EventsManager.Mail.ChangeMailTaskSuspended(this);
        }

        /// <summary>
        /// Восстанавливает задачу из состояния «Приостановлена».
        /// </summary>
        /// <returns>Возвращает <c>True</c>, если операция завершилась успешно; иначе <c>False</c>.</returns>
        /// <exception cref="SecurityException">
        /// Пользователь не обладает правами на выполнение операции.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Попытка восстановить задачу, статус которой не разрешает выполнить данную операцию.
        /// <para>
        /// -или-
        /// </para>
        /// <para>
        /// Задача не была приостановлена.
        /// </para>
        /// </exception>
        public override bool Restore()
        {
            if (!base.Restore())
            {
                return false;
            }

            return EventsManager.Mail.ChangeMailTaskSuspended(this);
        }

        /// <summary>
        /// Принимает задачу к выполнению.
        /// </summary>
        /// <returns>Возвращает <c>True</c>, если операция завершилась успешно; иначе <c>False</c>.</returns>
        /// <exception cref="SecurityException">
        /// Пользователь не обладает правами на выполнение операции.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Попытка принять задачу, статус которой не разрешает выполнить данную операцию.
        /// </exception>
        public override bool Accept()
        {
            if (!base.Accept())
            {
                return false;
            }

            // Only a manual accept by a single-executor task records the user as the predefined
            // executor for its state; automatic acceptance skips this.
            if (SaveSingleExecutor && AcceptType == MailTaskAcceptType.FirstExecutor)
            {
                ProcessReferenceObject process = Data.Process;
                if (process != null)
                {
                    Guid userGuid = Guid.Empty;
                    // The accepting owner is always stored as the indirect executor, while the
                    // state to bind can come from the executor provider.
                    Guid indirectExecutorGuid = Account.Owner.Guid;
                    if (Data.State is ISupportIndirectExecutor state)
                    {
                        userGuid = state.ExecutorProvider;
                    }
                    // With no provider, or a provider of Guid.Empty, the task's own state is used
                    // as the key.
                    if (userGuid == Guid.Empty)
                    {
                        userGuid = Data.StateGuid;
                    }
                    EventsManager.PredefinedExecutors.Register(process, new NextUserInfo(userGuid, indirectExecutorGuid));
                }
            }

            // This is registered for every successful accept, including automatic ones, unlike the
            // predefined executor above.
            EventsManager.Executors.Register(Data.ProcessGuid, Data.ActiveActionGuid, Account.Owner, false, true);

            return true;
        }

        /// <summary>
        /// Проверяет, мог ли пользователь выбрать управляющие решения для завершения задачи.
        /// </summary>
        /// <param name="solutionGuids">Список <see cref="Guid"/> управляющих решений.</param>
        /// <returns>Доступные решения.</returns>
        /// <exception cref="InvalidOperationException">Выбранного решения не может быть у текущего состояния.</exception>
        protected BranchObject[] ValidateComplete(IEnumerable<Guid> solutionGuids)
        {
            // Reject uses the cancel branch, but Cancel validates against the complete solutions
            // as well.
            return Validate(solutionGuids, Data.GetAvailableSolutions);
        }

        /// <summary>
        /// Проверяет, мог ли пользователь выбрать управляющие решения для отклонения задачи.
        /// </summary>
        /// <param name="solutionGuids">Список <see cref="Guid"/> управляющих решений.</param>
        /// <returns>Доступные решения.</returns>
        /// <exception cref="InvalidOperationException">Выбранного решения не может быть у текущего состояния.</exception>
        protected BranchObject[] ValidateReject(IEnumerable<Guid> solutionGuids)
        {
            // Only the single cancel branch counts for a reject, so any other solution is refused.
            return Validate(solutionGuids, () => Data.GetCancelBranch().AsArray());
        }

        private BranchObject[] Validate(IEnumerable<Guid> solutionGuids, Func<BranchObject[]> availableSolutionsFunc)
        {
            // A null list or empty data fails without a message; an empty list passes, because no
            // guid needs matching.
            if (solutionGuids == null || Data.IsEmpty)
            {
                throw new InvalidOperationException();
            }

            BranchObject[] availableSolutions = availableSolutionsFunc();
            // Every requested guid must match an available branch; duplicates are allowed, and
            // available branches that were not requested are ignored.
            if (solutionGuids.Any(g => !availableSolutions.Any(s => s.Guid == g)))
            {
                throw new InvalidOperationException(Texts.SolutionNotAvailableText);
            }

            return availableSolutions;
        }

        /// <summary>
        /// Активизирует качающуюся дугу, соответствующую решению выполнить задачу, в состоянии, закрепленном за данной задачей.
        /// </summary>
        /// <param name="comment">Текст комментария.</param>
        /// <returns>Возвращает <c>True</c>, если операция завершилась успешно; иначе <c>False</c>.</returns>
        /// <exception cref="SecurityException">
        /// Пользователь не обладает правами на выполнение операции.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Попытка закрытия задачи, статус которой не разрешает выполнить данную операцию.
        /// <para>
        /// -или-
        /// </para>
        /// <para>
        /// Задача не закреплена за определенным состоянием.
        /// </para>
        /// <para>
        /// -или-
        /// </para>
        /// <para>
        /// Состояние, за которым закреплена задача, не имеет ни одной исходящей качающейся дуги.
        /// </para>
        /// </exception>
        public virtual bool CompleteTask(string comment) =>
            Complete(comment, null, null, null);

        /// <summary>
        /// Активизирует качающуюся дугу, соответствующую выбранному решению выполнить задачу.
        /// </summary>
        /// <param name="comment">Текст комментария.</param>
        /// <param name="solutionGuid"><see cref="Guid"/> выбранного управляющего решения.</param>
        /// <returns>Возвращает <c>True</c>, если операция завершилась успешно; иначе <c>False</c>.</returns>
        /// <exception cref="SecurityException">
        /// Пользователь не обладает правами на выполнение операции.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Попытка закрытия задачи, статус которой не разрешает выполнить данную операцию.
        /// <para>
        /// -или-
        /// </para>
        /// <para>
        /// Задача не закреплена за определенным состоянием.
        /// </para>
        /// <para>
        /// -или-
        /// </para>
        /// <para>
        /// Состояние, за которым закреплена задача, не имеет ни одной исходящей качающейся дуги с указанным решением.
        /// </para>
        /// <para>
        /// -или-
        /// </para>
        /// <para>
        /// Попытка закрыть задачу указанным решением, когда включено расширенное закрытие задачи.
        /// </para>
        /// </exception>
        public virtual bool Complete(string comment, Guid solutionGuid)
        {
            // An empty solution guid is allowed only with the complex exit, where the decision is
            // made in the closing dialog.
            if (solutionGuid == Guid.Empty && !UseComplexExit)
            {
                throw new InvalidOperationException();
            }

            return Complete(comment, solutionGuid.AsArray(), null, null);
        }

        /// <summary>
        /// Активизирует качающуюся дугу, соответствующую выбранному решению выполнить задачу.
        /// </summary>
        /// <param name="comment">Текст комментария.</param>
        /// <param name="solutionGuids">Список <see cref="Guid"/> управляющих решений.</param>
        /// <param name="variableChanges">Список изменяемых переменных процесса.</param>
        /// <param name="localVariableChanges">Список изменяемых локальных переменных процесса.</param>
        /// <returns>Возвращает <c>True</c>, если операция завершилась успешно; иначе <c>False</c>.</returns>
        /// <exception cref="SecurityException">
        /// Пользователь не обладает правами на выполнение операции.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Попытка закрытия задачи, статус которой не разрешает выполнить данную операцию.
        /// <para>
        /// -или-
        /// </para>
        /// <para>
        /// Задача не закреплена за определенным состоянием.
        /// </para>
        /// <para>
        /// -или-
        /// </para>
        /// <para>
        /// Состояние, за которым закреплена задача, не имеет ни одной исходящей качающейся дуги с указанным решением.
        /// </para>
        /// </exception>
        public virtual bool Complete(string comment, IEnumerable<Guid> solutionGuids, ProcessVariableCollection variableChanges,
            ProcessVariableCollection localVariableChanges)
        {
            // Empty guids are dropped and null becomes an empty array, so validation and SendExit
            // see the same clean list.
            Guid[] solutions = solutionGuids?.Where(g => g != Guid.Empty).ToArray() ?? Array.Empty<Guid>();
            BranchObject[] branches = ValidateComplete(solutions);

            bool result = true;

            // The task itself is closed only when the type always completes or a chosen branch
            // ends the previous state; otherwise it stays open and only the exit is sent.
            if (IsAlwaysCompleteTask || branches.Where(s => solutions.Contains(s.Guid)).Any(s => s.EndPreviousState))
            {
                // This is the base Complete(string, ...) overload, not a recursive call, since
                // null does not fit the guid array overload's argument list here.
                result = Complete(comment, null);
            }

            // If closing the task fails, no exit is sent, so the process does not move on from a
            // task that is still open.
            if (result)
            {
                result = SendExit(solutions, comment, variableChanges, localVariableChanges);
            }

            return result;
        }

        /// <summary>
        /// Активизирует качающуюся дугу, соответствующую выбранному решению отказаться от исполнения задачи.
        /// </summary>
        /// <param name="comment">Текст комментария.</param>
        /// <param name="solutionGuids">Список <see cref="Guid"/> управляющих решений.</param>
        /// <param name="variableChanges">Список изменяемых переменных процесса.</param>
        /// <param name="localVariableChanges">Список изменяемых локальных переменных процесса.</param>
        /// <returns>Возвращает <c>True</c>, если операция завершилась успешно; иначе <c>False</c>.</returns>
        /// <exception cref="SecurityException">
        /// Пользователь не обладает правами на выполнение операции.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Попытка закрытия задачи, статус которой не разрешает выполнить данную операцию.
        /// <para>
        /// -или-
        /// </para>
        /// <para>
        /// Задача не закреплена за определенным состоянием.
        /// </para>
        /// <para>
        /// -или-
        /// </para>
        /// <para>
        /// Состояние, за которым закреплена задача, не имеет ни одной исходящей качающейся дуги с указанным решением.
        /// </para>
        /// </exception>
        public virtual bool Reject(string comment, IEnumerable<Guid> solutionGuids, ProcessVariableCollection variableChanges,
            ProcessVariableCollection localVariableChanges)
        {
            Guid[] solutions = solutionGuids?.Where(g => g != Guid.Empty).ToArray() ?? Array.Empty<Guid>();
            // The return value is not needed; the check is kept for the exception it throws on an
            // unavailable solution.
            ValidateReject(solutions);
            if (Reject(comment))
            {
                User owner = Account.Owner;
                // The owner is registered before the exit is sent, so the process state already
                // knows who rejected it when it leaves.
                EventsManager.Executors.Register(Data.ProcessGuid, Data.ActiveActionGuid, owner, true, false);
                return SendExit(solutions, comment, variableChanges, localVariableChanges);
            }

            return false;
        }

        /// <summary>
        /// Активизирует качающуюся дугу, соответствующую выбранному решению отменить процесс.
        /// </summary>
        /// <param name="comment">Текст комментария.</param>
        /// <param name="solutionGuids">Список <see cref="Guid"/> управляющих решений.</param>
        /// <param name="variableChanges">Список изменяемых переменных процесса.</param>
        /// <param name="localVariableChanges">Список изменяемых локальных переменных процесса.</param>
        /// <returns>Возвращает <c>True</c>, если операция завершилась успешно; иначе <c>False</c>.</returns>
        /// <exception cref="SecurityException">
        /// Пользователь не обладает правами на выполнение операции.
        /// </exception>
        /// <exception cref="InvalidOperationException">
        /// Попытка закрытия задачи, статус которой не разрешает выполнить данную операцию.
        /// <para>
        /// -или-
        /// </para>
        /// <para>
        /// Задача не закреплена за определенным состоянием.
        /// </para>
        /// <para>
        /// -или-
        /// </para>
        /// <para>
        /// Состояние, за которым закреплена задача, не имеет ни одной исходящей качающейся дуги с указанным решением.
        /// </para>
        /// </exception>
        public virtual bool Cancel(string comment, IEnumerable<Guid> solutionGuids, ProcessVariableCollection variableChanges,
            ProcessVariableCollection localVariableChanges)
        {
            Guid[] solutions = solutionGuids?.Where(g => g != Guid.Empty).ToArray() ?? Array.Empty<Guid>();
            ValidateComplete(solutions);
            // The comment is not stored on the cancelled task; it reaches the process only through
            // SendExit.
            if (Cancel(null))
            {
                EventsManager.Executors.Register(Data.ProcessGuid, Data.ActiveActionGuid, Account.Owner, true, false);
                return SendExit(solutions, comment, variableChanges, localVariableChanges);
            }

            return false;
        }

        /// <summary>
        /// Устанавливает список объектов на активнизируемое действие.
        /// </summary>
        /// <param name="nextObjects">Список объектов. </param>
        public void SetObjectsOnActiveAction(IEnumerable<ObjectInfo> nextObjects)
        {
            EventsManager.Objects.Register(Data.Process, Data.ActiveAction, nextObjects);
        }

        /// <summary>
        /// Отправляет качающуюся дугу, связанную с состоянием задачи.
        /// </summary>
        /// <param name="solutionGuids">Код <see cref="Guid"/> выбранного управляющего решения.</param>
        /// <param name="comment">Текст комментария.</param>
        /// <param name="variableChanges">Новые значения процессных переменных.</param>
        /// <param name="localVariableChanges">Новые значения локальных процессных переменных.</param>
        /// <returns>Возращает <c>True</c>, если качающая дуга была отослана; иначе: <c>False</c></returns>
        protected bool SendExit(IEnumerable<Guid> solutionGuids, string comment,
            ProcessVariableCollection variableChanges, ProcessVariableCollection localVariableChanges)
        {
            ActiveActionReferenceObject action = Data.ActiveAction;
            StateObject state = action?.TryGetState();

            // Without an active action or its state there is nothing to leave, and false is
            // returned after the task was already closed by the caller.
            if (action == null || state == null)
            {
                return false;
            }

            // Empty guids are filtered again because this protected method can also be called
            // directly by subclasses.
            Guid[] solutions = solutionGuids.Where(s => s != Guid.Empty).ToArray();
            // Next users are passed only when they were explicitly set; null lets the process pick
            // executors itself.
            List<NextUserInfo> nextUsers = Data.IsSetNextUser ? Data.NextUsers : null;

            User executor = Account.Owner;
            IReadOnlyCollection<CommentInfo> comments = CommentInfo.Make(executor, comment, true);

            // The exit time is local DateTime.Now, not UTC.
            state.Exit(action, DateTime.Now, solutions, Data.NextObjects, nextUsers, executor, comments, variableChanges, localVariableChanges);

            return true;
        }

        /// <summary>
        /// Строит тело почтового сообщения на основе текста и информации о действии и данных процесса.
        /// </summary>
        /// <param name="data">Данные о выполнении бизнес-процесса.</param>
        /// <param name="text">Текст почтового сообщения.</param>
        /// <param name="activeActionData">Данные об активном действии.</param>
        /// <param name="clearComments">Признак, определяющий необходимость убрать комментарии для состояния рассылки результатов.</param>
        internal void BuildBodyWithData(Events.Contexts.Data.BusinessProcessContextData data, string text, ActiveActionData activeActionData = null, bool clearComments = true)
        {
            // Without action data the comment string is null, and the body is built from the text
            // alone.
            string commentString = activeActionData?.BuildCommentString(data?.Procedure, clearComments);
            BuildBody(text, commentString);
        }

        /// <summary>
        /// Возвращает текст с дополнительной информацией, выводимой в конце почтового сообщения, в формате HTML.
        /// </summary>
        /// <returns>
        /// Текст с дополнительной информацией.
        /// </returns>
        internal string GetHtmlInformation(string sb, bool includeComments = true)
        {
            return InsertBodyHtml(builder =>
            {
                builder.Append(sb);
                builder.Append("<br />");

                // A 50-character underscore line separates the message text from the footer.
                string splitter = new string('_', 50);
                builder.Append($"{splitter}<br/>");

                builder.Append("<p style='font-size:0.8em;'>");
                builder.AppendFormat("<b>{0}:</b> {1}<br />", Texts.From, From);
                // Unsent tasks have no sent date, so that line is left out.
                if (SentDate.HasValue)
                {
                    builder.AppendFormat("<b>{0}:</b> {1:f}<br />", Texts.Sent, SentDate.Value);
                }
                if (To.Count > 0)
                {
                    builder.AppendFormat("<b>{0}:</b> {1}<br />", Texts.Executors, To);
                }
                builder.AppendFormat("<b>{0}:</b> {1}<br />", Texts.Subject, Subject);

                // Comments are looked up only when there is process data, since empty data has no
                // active action.
                if (includeComments && !Data.IsEmpty)
                {
                    ActiveActionManager.BuildHtmlComments(Data.ActiveAction, builder);
                }
                builder.Append("</p>");
            }, false);
        }

        /// <summary>
        /// Выполняет завершение задачи.
        /// </summary>
        /// <param name="solutionData">Данные о автоматическом решении.</param>
        protected void OnComplete(ProcessTaskDecisionData solutionData)
        {
            if (solutionData == null)
            {
                throw new ArgumentNullException(nameof(solutionData));
            }

            // Next users are set before attachments are synced and saved, so the single save
            // stores both.
            Data.SetNextUser(solutionData.NextUsers);

            this.SyncAttachments(solutionData.Objects, true, false);

            Save(true);
        }

        /// <summary>
        /// Выполняет подготовку данных для переназначения задачи.
        /// </summary>
        /// <param name="newMailTask">Почтовая задача, которая будет создана при переназначении задачи.</param>
        /// <returns>Подготовленные данные задачи для переназначения.</returns>
        protected ProcessMailTaskData OnReplan(ProcessMailTask newMailTask)
        {
            if (newMailTask == null)
            {
                throw new ArgumentNullException(nameof(newMailTask));
            }

            // The attachments of the new task are merged into this task before the data for the
            // new task is built.
            this.SyncAttachments(newMailTask.Attachments.OfType<ProcessObjectAttachment>());

            return new ProcessMailTaskData(newMailTask);
        }

        /// <summary>
        /// Выполняет получение сериализованных данных из свойства Data, метод сделан для доступа из наследных обьектов DOCs не в домене процессов.
        /// </summary>
        internal string GetDataInternal()
        {
            return GetData();
        }

        /// <summary>
        /// Выполняет установку сериализованных данных в свойство Data, метод сделан для доступа из наследных обьектов DOCs не в домене процессов.
        /// </summary>
        internal void SetDataInternal(string data)
        {
            // Blank text is stored as null, so the getter falls back to the empty data.
            SetData(string.IsNullOrWhiteSpace(data) ? null : data);
        }

        /// <summary>
        /// Возвращает данные, связанные с почтовой задачей.
        /// </summary>
        /// <returns>
        /// Данные, связанные с почтовой задачей, в формате XML.
        /// </returns>
        protected override string GetData()
        {
            // Empty data is written as an empty string, which SetDataInternal later turns back
            // into null.
            if (!Data.IsEmpty)
            {
                return Configuration.XmlSerializerManager.Serialize(Data, Account.Connection, true, true);
            }

            return string.Empty;
        }

        /// <summary>
        /// Устанавливает данные, связанные с почтовой задачей.
        /// </summary>
        /// <param name="data">Данные, связанные с почтовой задачей, в формате XML.</param>
        protected override void SetData(string data)
        {
            // The string is only kept here; it is parsed on the next read of Data, and a data
            // object already loaded is dropped so that read uses the new string.
            _serializedData = data;
            _data = null;
        }

        private void ValidateAccess()
        {
            if (!Account.Connection.IsSystem)
            {
                throw new InvalidOperationException(Strings.Messages.NoRightsForOperation);
            }
        }

        /// <summary>
        /// Сохраняет все изменения задачи.
        /// </summary>
        /// <param name="isChanged">Признак того что были внесены изменения.</param>
        /// <exception cref="System.InvalidOperationException">Пользователь не имеет права сохранить задачу.</exception>
        public void Save(bool isChanged)
        {
            // The flag argument is ignored; the task is always marked modified before saving.
            SetModified();
            Save();
        }

        /// <summary>
        /// Сохраняет все изменения задачи.
        /// </summary>
        public override void Save()
        {
            // Sent tasks skip the system-connection check, but the attachments are read so they
            // are loaded before the base save.
            if (IsSent)
            {
                _ = Attachments;
            }
            else
            {
                // Only a system connection may save a task that is not sent yet.
                ValidateAccess();
            }

            base.Save();
        }

        /// <summary>
        /// Отправляет задачу адресатам.
        /// </summary>
        public override void Send()
        {
            // External addresses are added before the base send, so that send already includes
            // them.
            ValidateAccess();
            SetExternalEMailAdresses();
            base.Send();
        }

        private void SetExternalEMailAdresses()
        {
            // Addresses already in the list are kept and new ones are appended.
            Emails ??= new List<EMailAddress>();

            foreach (MailUser executor in To)
            {
                // Only users who want immediate mail and have an address are added, each address
                // at most once.
                if ((executor.User.MailSendMode == MailSendMode.EMail || executor.User.MailSendMode == MailSendMode.All) && !string.IsNullOrEmpty(executor.User.Email) &&
                    !Emails.Any(e => e.Address == executor.User.Email))
                {
                    Emails.Add(new EMailAddress(executor.User.Email, executor.User.FullName));
                }
            }
        }

        #region ISupportTask Interface

        // Свойства и методы, реализующие интерфейс ISupportTask

        ServerConnection ISupportTask.Connection
        {
            get
            {
                return Account.Connection;
            }
        }

        /// <summary>
        /// Only process object attachments count; other attachment kinds are left out.
        /// </summary>
        IEnumerable<ObjectInfo> ISupportTask.AttachmentObjects => ObjectInfo.Convert(Attachments.OfType<ProcessObjectAttachment>());

        #endregion
    }
}
