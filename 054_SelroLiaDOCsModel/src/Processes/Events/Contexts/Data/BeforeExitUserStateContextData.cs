using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
    /// <summary>
    /// Данные о контексте события <see cref="ProcessActionEventType.BeforeExitUserState"/> - перед выходом из пользовательского состояния.
    /// </summary>
    [Serializable]
    [UnregisterProperty("Solutions")]
    public class BeforeExitUserStateContextData : StateContextData
    {
        #region Constructors

        /// <summary>
        /// Инициализирует новый экземпляр класса BeforeExitUserStateContextData.
        /// </summary>
        public BeforeExitUserStateContextData()
        {
        }

        /// <summary>
        /// Конструктор класса <see cref="BeforeExitUserStateContextData"/>.
        /// </summary>
        /// <param name="state">Состояние</param>
        /// <param name="activeAction">Активное действие</param>
        public BeforeExitUserStateContextData(StateObject state, ActiveActionReferenceObject activeAction) : base(state, activeAction)
        {
        }

        /// <summary>
        /// Конструктор класса <see cref="BeforeExitUserStateContextData"/>.
        /// </summary>
        /// <param name="state">Состояние, которое является контекстом данного макроса</param>
        /// <param name="data">Данные о контексте выполнения процесса.</param>
        public BeforeExitUserStateContextData(StateObject state, ProcessActionContextData data) : base(state, data)
        {
        }

        /// <summary>
        /// Конструктор класса <see cref="BeforeExitUserStateContextData"/> (глубокое копирование).
        /// </summary>
        /// <param name="data">Данные о контексте события Перед выходом из состояния.</param>
        protected BeforeExitUserStateContextData(ExitUserStateContextData data) : base(data)
        {
        }

        #endregion

        #region Properties

        /// <summary>
        /// Возвращает или задает исполнителя данной задачи.
        /// </summary>
        [XmlIgnore]
        public User Executor
        {
            // Only ExecutorGuid is serialized. After deserialization the user is looked up on
            // first read. If the lookup returns null or a non-User, _executor stays null and the
            // lookup repeats on every read.
            get
            {
                if (_executor == null && _executorGuid != Guid.Empty)
                    _executor = Connection.References.Users.Find(_executorGuid) as User;

                return _executor;
            }
            // Keeps the guid in step with the user. Assigning null sets the guid to Guid.Empty, so
            // no lookup is attempted afterwards.
            set
            {
                _executor = value;
                _executorGuid = _executor?.Guid ?? Guid.Empty;
            }
        }

        /// <summary>
        /// Возвращает или задает идентификатор исполнителя данной задачи.
        /// </summary>
        [XmlAttribute]
        public Guid ExecutorGuid
        {
            get { return _executorGuid; }
            // An unchanged guid returns early so the cached user survives. A new guid drops it,
            // and the next Executor read looks the user up again.
            set
            {
                if (_executorGuid == value)
                    return;

                _executorGuid = value;
                _executor = null;
            }
        }

        /// <summary>
        /// Возвращает или задает комментарий исполнителя, введённый при выполнении задачи.
        /// </summary>
        /// <remarks>
        /// Не будет сохранен при сериализации.
        /// </remarks>
        [XmlIgnore]
        public string Comment { get; set; }

        /// <summary>
        /// Возвращает или задает объекты бизнес-процесса.
        /// </summary>
        public List<ObjectInfo> Objects
        {
            get { return _objects ?? (_objects = new List<ObjectInfo>()); }
            // Null entries are removed and a new list is stored, so later changes to the caller's
            // list are not seen here. Assigning null leaves the field null, and the next read
            // creates an empty list.
            set { _objects = value?.SkipNulls().ToList(); }
        }

        /// <summary>
        /// Возвращает или задает идентификаторы выбранных переходов бизнес-процесса из текущего состояния.
        /// </summary>
        public List<Guid> TransitionGuids
        {
            get { return _transitionGuids ?? (_transitionGuids = new List<Guid>()); }
            set
            {
                // Replacing the list invalidates the cached Transitions. Adding or removing guids
                // in the returned list does not, so the cache keeps its old content.
                _transitionGuids = value;
                _transitions = null;
            }
        }

        /// <summary>
        /// Возвращает или задает выбранные переходы бизнес-процесса из текущего состояния.
        /// </summary>
        [XmlIgnore]
        public List<BranchObject> Transitions
        {
            get
            {
                // Built once and cached until TransitionGuids is reassigned.
                if (_transitions == null)
                {
                    if (TransitionGuids.Count == 0)
                        _transitions = new List<BranchObject>();
                    else
                    {
                        var branches = State.StateBranches;
                        // Guids with no matching branch in State.StateBranches are dropped.
                        // Repeated guids resolve to the same branch and are kept once, in order of
                        // first appearance. For example, guids [a, x, a] with unknown x give
                        // [branch a].
                        _transitions = TransitionGuids.Select(guid => branches.FirstOrDefault(branch => branch.Guid == guid)).Where(branch => branch != null).Distinct().ToList();
                    }
                }

                return _transitions;
            }
        }

        /// <summary>
        /// Возвращает конфликты между пользовательскими состояниями, возникающие при выходе из данного состояния в пользовательские состояния перед сменой исполнителя.
        /// </summary>
        /// <remarks>
        /// Первым элементом массива значений является пользователь, производящий смену исполнителя.<br/>
        /// Последующие элементы массива являются конфликтами и перечисляются.
        /// </remarks>
        [XmlIgnore]
        public Dictionary<StateObject, User[]> UserConflicts { get; set; }

        /// <summary>
        /// Возвращает или задает набор значений измененных системных переменных бизнес-процесса.
        /// </summary>
        public ProcessVariableCollection VariableChanges { get; set; }
        
        /// <summary>
        /// Возвращает или задает набор значений измененных локальных переменных бизнес-процесса.
        /// </summary>
        public ProcessVariableCollection LocalVariableChanges { get; set; }

        #endregion

        internal T CreateProxyExecutor<T>(Func<User, MacroContext, T> creator, MacroContext context)
        {
            // Reading Executor may trigger a user lookup. When no user resolves, the creator is
            // not called and default(T) is returned, which is null for reference types.
            if (Executor != null)
                return creator(Executor, context);

            return default(T);
        }

        #region Protected members

        /// <summary>
        /// Вызывает удаление всех загруженных данных из кеша вызова этого провайдера.
        /// </summary>
        /// <param name="unregisterData">Передается базовой реализации.</param>
        protected internal override void ClearDataCache(bool unregisterData)
        {
            // Only the resolved user is dropped. The guid is kept, so Executor is looked up again
            // on its next read. The Transitions cache is not cleared here.
            base.ClearDataCache(unregisterData);
            _executor = null;
        }

        /// <summary>
        /// Копирует <see cref="BeforeExitUserStateContextData"/> из заданных данных.
        /// </summary>
        protected override void Copy(EventContextData data)
        {
            // The executor guid and cached user are copied only from another
            // BeforeExitUserStateContextData. For any other source these fields keep their current
            // values.
            if (data is BeforeExitUserStateContextData sourceData)
            {
                _executorGuid = sourceData._executorGuid;
                _executor = sourceData._executor;
            }

            base.Copy(data);
        }

        #endregion

        #region Private members

        private Guid _executorGuid;
        private User _executor;
        private List<ObjectInfo> _objects;
        private List<Guid> _transitionGuids;
        private List<BranchObject> _transitions;

        #endregion Private members
    }
}
