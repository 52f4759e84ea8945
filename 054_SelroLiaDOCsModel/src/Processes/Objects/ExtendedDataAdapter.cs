namespace SelroLia.DOCs.Model.Processes.Objects {
    using System;
    using System.Collections.Generic;
    using SelroLia.DOCs.Model.Processes.Dialogs;
    using SelroLia.DOCs.Model.Processes.Events;
    using SelroLia.DOCs.Model.Processes.Events.Handlers;
    using SelroLia.DOCs.Model.Processes.Parameters;
    using SelroLia.DOCs.Model.Processes.Variables;
    using SelroLia.DOCs.Model.References;
    using SelroLia.DOCs.Model.References.Procedures;

    /// <summary>
    /// Представляет адаптер для работы с объектом, в котором доступны параметры и обработчики.
    /// </summary>
    internal abstract class ExtendedDataAdapter : ExtendedDataProvider, IExtendedDataAdapter {

        /// <summary>
        /// One static lock is shared by every adapter, because the registry is keyed globally and
        /// creation, lookup and removal of managers must not interleave across instances.
        /// </summary>
        private static readonly Object _lockManagerRegistration = new Object();
        private ExtendedDataManager _extendedDataManager;

        /// <summary>
        /// Создает экземпляр объекта.
        /// </summary>
        /// <param name="procedure">Процедура, которая поддерживает параметры и обработчики.</param>
        public ExtendedDataAdapter(ProcedureReferenceObject procedure) : base(procedure) {
        }

        #region Свойства расширения

        /// <summary>
        /// Возвращает или задает менеджер расширения.<br />
        /// Создается автоматически в случае необходимости.
        /// </summary>
        protected ExtendedDataManager ExtendedDataManager {
            get {
                // The existence check runs outside the lock, so two threads can both enter; the
                // inner method repeats the check, and the second one to get the lock reuses the
                // manager the first one assigned.
                if (!IsExtendedDataManagerExist) {
                    lock(_lockManagerRegistration) {
                        CreateExtendedDataManagerImplementation();
                    }
                }

                return _extendedDataManager;
            }

            private set {
                _extendedDataManager = value;
            }
        }

        /// <summary>
        /// Возвращает значение, указывающее, существует ли неосвобожденный менеджер расширения.
        /// </summary>
        internal bool IsExtendedDataManagerExist {
            get {
                // A manager that has been disposed counts as absent, so the next access through
                // ExtendedDataManager builds or fetches a fresh one instead of using a dead
                // instance.
                return _extendedDataManager != null && !_extendedDataManager.IsDisposed;
            }
        }

        /// <summary>
        /// Возвращает значение, указывающее, были ли изменены данные объекта.
        /// </summary>
        public bool IsModified {
            get {
                // Checking existence first keeps this property from creating a manager just to
                // report that nothing changed.
                return IsExtendedDataManagerExist && ExtendedDataManager.IsChanged;
            }
        }

        /// <summary>
        /// Возвращает коллекцию переменных процессов.
        /// </summary>
        public ProcessVariableCollection Variables {
            get {
                return ExtendedDataManager.Variables;
            }
        }

        /// <summary>
        /// Возвращает коллекцию сохраненных диалогов.
        /// </summary>
        public DialogDataCollection Dialogs {
            get {
                return ExtendedDataManager.Dialogs;
            }
        }

        /// <summary>
        /// Возвращает коллекцию шаблонов переменных.
        /// </summary>
        public VariablesTemplateCollection VariableTemplates {
            get {
                return ExtendedDataManager.VariableTemplates;
            }
        }

        #endregion

        #region Методы

        /// <summary>
        /// Возвращает коллекцию коллекций параметров, назначенных объекту.<br />
        /// Изменения в возвращаемых элементах вступят в силу только после сохранения изменений вызовом метода <see cref="ApplyChanges()"/>.
        /// </summary>
        /// <param name="ro">Объект, параметры которого необходимо вернуть.</param>
        /// <returns>Коллекции наборов параметров.</returns>
        public ICollection<ParameterValueCollection> GetParameterValues(ReferenceObject ro) {
            return ExtendedDataManager.GetParameterValues(ro);
        }

        /// <summary>
        /// Возвращает коллекцию значений параметра, назначенного объекту.<br />
        /// Изменения в возвращаемых элементах вступят в силу только после
        /// сохранения изменений вызовом метода <see cref="ApplyChanges()"/>.
        /// </summary>
        /// <param name="ro">Объект, параметры которого необходимо вернуть.</param>
        /// <param name="parameterGuid">Глобальный уникальный идентификатор параметра, значение которого необходимо вернуть.</param>
        /// <returns>Коллекция из одного или нескольких значений запрашиваемого параметра.</returns>
        public ParameterValue[] GetParameterValue(ReferenceObject ro, Guid parameterGuid) {
            return ExtendedDataManager.GetParameterValue(ro, parameterGuid);
        }

        /// <summary>
        /// Возвращает коллекцию значений параметра, назначенного объекту.<br />
        /// Изменения в возвращаемых элементах вступят в силу только после
        /// сохранения изменений вызовом метода <see cref="ApplyChanges()"/>.
        /// </summary>
        /// <param name="ro">Объект, параметры которого необходимо вернуть.</param>
        /// <param name="guid">Глобальный уникальный идентификатор параметра, значение которого необходимо вернуть.</param>
        /// <returns>Коллекция из одного или нескольких значений запрашиваемого параметра.</returns>
        public ParameterValueCollection GetParameterValueInternal(ReferenceObject ro, Guid guid) {
            return ExtendedDataManager.GetParameterValueInternal(ro, guid);
        }

        /// <summary>
        /// Удаляет значение параметра, назначенное объекту.<br />
        /// Изменения вступят в силу только после
        /// сохранения изменений вызовом метода <see cref="ApplyChanges()"/>.
        /// </summary>
        /// <param name="ro">Объект, параметры которого необходимо удалить.</param>
        /// <param name="parameter">Параметр, значение которого необходимо удалить.</param>
        public void RemoveParameterValue(ReferenceObject ro, ProcessParameterInfo parameter) {
            ExtendedDataManager.RemoveParameterValue(ro, parameter);
        }

        /// <summary>
        /// Устанавливает значение параметра, назначенного объекту.<br />
        /// Изменения вступят в силу только после
        /// сохранения изменений вызовом метода <see cref="ApplyChanges()"/>.
        /// </summary>
        /// <param name="ro">Объект, параметру которого необходимо задать значение.</param>
        /// <param name="parameter">Параметр, к которому необходимо задать значение.</param>
        /// <param name="value">Значение, которое необходимо задать.</param>
        /// <returns>Коллекция из одного или нескольких значений запрошенного параметра.</returns>
        public ParameterValueCollection SetParameterValue(ReferenceObject ro, ProcessParameterInfo parameter, ParameterValue value) {
            return ExtendedDataManager.SetParameterValue(ro, parameter, value);
        }

        /// <summary>
        /// Начинает изменения данных расширения.
        /// </summary>
        public void BeginChanges() {
            // A second BeginChanges while unsaved edits exist keeps the current session; otherwise
            // it only ensures a manager exists, and an unchanged live manager is left as it is.
            if (IsExtendedDataManagerExist) {
                if (ExtendedDataManager.IsChanged) {
                    // Для повторного вызова.
                    return;
                }
            }
            lock(_lockManagerRegistration) {
                CreateExtendedDataManagerImplementation();
            }
        }

        /// <summary>
        /// Отменяет все несохраненные изменения данных расширения.
        /// </summary>
        public void CancelChanges() {
            // The local reference is dropped before the shared entry is unregistered, so the next
            // access recreates the manager from stored data rather than reusing the cancelled one.
            ExtendedDataManager = null;
            lock (_lockManagerRegistration) {
                // This unregisters the shared entry for the key, so other adapters using the same
                // key lose their cached session too.
                ExtendedDataManagerProvider.UnregisterExtendedDataManager(GetKey(), true);
            }
        }

        /// <summary>
        /// Отменяет все несохраненные изменения данных расширения для указанного объекта.
        /// </summary>
        /// <param name="object">Объект, для которого необходимо выполнить отмену изменений.</param>
        public void CancelChanges(SelroLia.DOCs.Model.References.ReferenceObject @object) {
            // Only the given object's edits are reverted; the shared session and its registry
            // entry stay in place.
            ExtendedDataManager.CancelChanges(@object);
        }

        /// <summary>
        /// Сохраняет все данные расширений.
        /// </summary>
        public void ApplyChanges() {
            ExtendedDataManager.SaveExtendedData(this);
        }

        /// <summary>
        /// Возвращает данные расширения в виде XML-строки
        /// </summary>
        internal string GetCurrentExtendedData() {
            // The data is built from the current in-memory state of the manager, including unsaved
            // edits, and then serialized, so the result may differ from what is stored.
            var extendedProperties = ExtendedDataManager.CreateExtendedData(this);
            return SerializeExtendedData(extendedProperties);
        }

        /// <summary>
        /// Сохраняет данные параметров и обработчиков процедуры расширения, если они были изменены,
        /// и завершает текущую сессию изменений.
        /// </summary>
        /// <param name="endChanges"> <b>true</b> — после сохранения начать новую сессию изменения расширенных свойств<br />
        /// <b>false</b> — не начинать новую сессию.</param>
        public void ApplyChanges(bool endChanges) {
            // Unchanged data is not saved, but the registry entry is still removed in both
            // branches, so the session ends either way.
            if (IsModified) {
                ApplyChanges();

                lock(_lockManagerRegistration) {
                    // Saving happens before the lock; the entry is then removed and, when
                    // requested, recreated inside the same lock so no other thread can register a
                    // manager for this key in between.
                    ExtendedDataManagerProvider.UnregisterExtendedDataManager(GetKey(), true);
                    if (endChanges) {
                        // The field still points to the saved manager, so this call returns early
                        // unless that manager was disposed when it was unregistered.
                        CreateExtendedDataManagerImplementation();
                    }
                }
            } else {
                lock(_lockManagerRegistration) {
                    ExtendedDataManagerProvider.UnregisterExtendedDataManager(GetKey(), true);
                }
            }
        }

        /// <summary>
        /// Сохраняет данные параметров и обработчиков, назначенные объекту.
        /// </summary>
        /// <param name="object">Объект, данные расширения которого необходимо сохранить.</param>
        public void ApplyChanges(ReferenceObject @object) {
            // Saves only the given object's data; the session stays registered and other pending
            // edits remain unsaved.
            ExtendedDataManager.SaveChanges(@object);
        }

        /// <summary>
        /// Возвращает значение, указывающее, были ли изменены данные параметров, назначенных объекту.
        /// </summary>
        /// <param name="object">Объект, значения параметров которого интересуют.</param>
        public bool GetIsModified(ReferenceObject @object) {
            return ExtendedDataManager.IsChangedFor(@object);
        }

        /// <summary>
        /// Возвращает коллекцию обработчиков расширенных свойств.<br />
        /// Изменения в возвращаемых элементах вступят в силу только после
        /// сохранения изменений вызовом метода <see cref="ApplyChanges()"/>
        /// </summary>
        /// <returns>Коллекция полученных обработчиков.</returns>
        public IEnumerable<ObjectProcessEventHandlerCollection> GetHandlers() {
            return ExtendedDataManager.GetHandlers();
        }

        /// <summary>
        /// Возвращает коллекцию обработчиков, назначенных объекту.<br />
        /// Изменения в возвращаемых элементах вступят в силу только после
        /// сохранения изменений вызовом метода <see cref="ApplyChanges()"/>.
        /// </summary>
        /// <param name="object">Объект, обработчики которого необходимо вернуть.</param>
        /// <returns>Коллекция обработчиков, назначенных объекту.</returns>
        public IEnumerable<ProcessEventHandlerCollection> GetHandlers(ReferenceObject @object) {
            return ExtendedDataManager.GetHandlers(@object);
        }

        /// <summary>
        /// Возвращает коллекцию диалогов, назначенных объекту.<br />
        /// Изменения в возвращаемых элементах вступят в силу только после
        /// сохранения изменений вызовом метода <see cref="ApplyChanges()"/>.
        /// </summary>
        /// <param name="object">Объект, диалоги которого необходимо вернуть.</param>
        /// <returns>Коллекция диалогов, назначенных объекту.</returns>
        public DialogUsingCollection GetDialogs(ReferenceObject @object) {
            return ExtendedDataManager.GetDialogs(@object);
        }

        /// <summary>
        /// Возвращает коллекцию обработчиков, назначенных объекту по событию.
        /// </summary>
        /// <param name="object">Объект, обработчик которого необходимо вернуть.</param>
        /// <param name="event">Событие, к которому назначен обработчик.</param>
        /// <returns>Коллекция обработчиков, назначенных объекту.</returns>
        public ProcessEventHandlerCollection GetHandlers(ReferenceObject @object, ProcessEvent @event) {
            return ExtendedDataManager.GetHandlers(@object, @event);
        }

        #endregion

        #region Вспомогательные методы

        /// <summary>
        /// Создает экземпляр отдельного менеджера расширенных данных независимо от общего списка.<br />
        /// Необходимо для создания редактируемых отдельно копий.
        /// </summary>
        /// <param name="provider">Провайдер данных расширения.</param>
        private ExtendedDataManager CreateExtendedDataManagerImplementation(ExtendedDataProvider provider) {
            var extendedDataManager = CreateExtendedDataManager();
            // A subclass returning null from CreateExtendedDataManager is treated as a contract
            // breach and fails here, before Initialize could be called on null.
            if (extendedDataManager == null) {
                throw new InvalidOperationException("extendedDataManager");
            }
            extendedDataManager.Initialize(provider);

            return extendedDataManager;
        }

        /// <summary>
        /// Создает экземпляр менеджера расширенных данных.<br />
        /// Сначала ищет экземпляр в реестре <see cref="T:SelroLia.DOCs.Model.Processes.ExtendedDataManagerProvider"/> и если найден
        /// и его версия и дата изменения совпадают с текущими, то берет его из реестра,
        /// иначе создает экземпляр и регистрирует.
        /// </summary>
        private void CreateExtendedDataManagerImplementation() {
            // Returns early when this instance already holds a live manager, so a second call
            // neither replaces it nor touches the registry. Callers that need a rebuild must clear
            // or dispose the current manager first.
            if (IsExtendedDataManagerExist) {
                return;
            }

            var key = GetKey();
            var extendedDataManager = ExtendedDataManagerProvider.GetExtendedDataManager(key);
            if (extendedDataManager != null) {
                // A cached manager is reused only while both the stored version and edit date
                // still match; if either differs, the stale entry is unregistered and a new one is
                // built from current data, so edits made against an old version are not carried
                // over.
                if (extendedDataManager.Version != GetVersion() || extendedDataManager.EditDate != GetEditDate()) {
                    ExtendedDataManagerProvider.UnregisterExtendedDataManager(key, true);
                    extendedDataManager = null;
                }
            }

            if (extendedDataManager != null) {
                _extendedDataManager = extendedDataManager;
            } else {
                // The same instance is assigned to the field and then registered under the key, so
                // later adapters with an equal key and matching version share this session instead
                // of creating their own.
                _extendedDataManager = extendedDataManager = this.CreateExtendedDataManagerImplementation(this);

                ExtendedDataManagerProvider.RegisterExtendedDataManager(key, extendedDataManager);
            }
        }

        /// <summary>
        /// Удаляет экземпляр менеджера расширенных данных, связанный с указанным ключом.
        /// </summary>
        protected static void UnregisterExtendedDataManager(Guid key) {
            lock(_lockManagerRegistration) {
                // Unlike the instance methods, this passes false as the second argument to the
                // provider.
                ExtendedDataManagerProvider.UnregisterExtendedDataManager(key, false);
            }
        }

        /// <summary>
        /// Возвращает ключ менеджера расширенных данных.
        /// </summary>
        internal abstract Guid GetKey();

        /// <summary>
        /// Возвращает версию данных расширения.
        /// </summary>
        internal abstract Int32 GetVersion();

        /// <summary>
        /// Возвращает дату изменения данных расширения.
        /// </summary>
        internal abstract DateTime GetEditDate();

        /// <summary>
        /// Создает объект менеджера расширенных данных.
        /// </summary>
        internal abstract ExtendedDataManager CreateExtendedDataManager();

        /// <summary>
        /// Вызывается для освобождения внутренних объектов.
        /// </summary>
        internal abstract void Dispose();

        /// <summary>
        /// Удаляет экземпляр менеджера расширенных данных.
        /// </summary>
        internal abstract void UnregisterExtendedDataManager();

        /// <summary>
        /// Возвращает коллекцию обработчиков расширенных свойств.<br />
        /// Изменения в возвращаемых элементах вступят в силу только после
        /// сохранения изменений вызовом метода <see cref="ApplyChanges()"/>
        /// </summary>
        public abstract IEnumerable<ProcessEventHandlerCollection> Handlers {
            get;
        }

        #endregion

    }
}
