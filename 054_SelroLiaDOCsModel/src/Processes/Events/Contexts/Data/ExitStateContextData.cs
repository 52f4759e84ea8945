using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
    /// <summary>
    /// Класс, описывающий контекст события выхода из состояния.
    /// </summary>
    [Serializable]
    public class ExitStateContextData : StateContextData
    {
        private List<Guid> _transitionGuids; // Доступны переходы (guid)
        private List<ObjectInfo> _nextObjects; // Добавленные объекты в задание
        private List<NextUserInfo> _nextUsers; // Пользователи в добавленном маршруте
        private List<BranchObject> _transitions;  // Доступны переходы  

        /// <summary>
        /// The property starts true while the attribute default is false, so an instance with no
        /// objects keeps the attribute in XML.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue(false)]
        public bool IsEmptyNextObjects { get; set; } = true;

        protected CommentInfo[] _comments; // Комментарии

        public ExitStateContextData()
        {
        }

        public ExitStateContextData(StateObject state)
            : base(state)
        {
        }

        public ExitStateContextData(StateObject state, ActiveActionReferenceObject activeAction)
            : base(state, activeAction)
        {
        }

        public ExitStateContextData(StateObject state, ProcessActionContextData data)
            : base(state, data)
        {
        }

        protected ExitStateContextData(ExitStateContextData data)
            : base(data)
        {
        }

        /// <summary>
        /// Выбранные переходы
        /// </summary>
        public List<Guid> TransitionGuids
        {
            get => _transitionGuids ?? (_transitionGuids = new List<Guid>());
            set
            {
                // Кеш перезапускается
                _transitionGuids = value;
                // Transitions is derived from these guids, so replacing the list must drop the
                // cached branches or they would go stale.
                _transitions = null;
            }
        }

        /// <summary>
        /// Список пользователей в добавляемом маршруте
        /// </summary>
        public List<NextUserInfo> NextUsers
        {
            get => _nextUsers ?? (_nextUsers = new List<NextUserInfo>());
            set => _nextUsers = value;
        }

        /// <summary>
        /// Список объектов, добавляемых в задание
        /// </summary>
        public List<ObjectInfo> NextObjects
        {
            // Unlike the other lists this getter does not create an empty list.
            get => _nextObjects; // Возвращает null, если список пуст
            set
            {
                _nextObjects = value;
                // A null list sets the flag, so a serializer sees an absent list and an explicitly
                // empty one the same way; OnDeserialized restores the distinction.
                IsEmptyNextObjects = value == null; // Для пустого списка "NextObjects" будет попадать параметр "IsEmptyNextObjects"
            }
        }

        /// <summary>
        /// Список путей
        /// </summary>
        [XmlIgnore]
        public List<BranchObject> Transitions
        {
            get
            {
                // The cache is rebuilt lazily on first read after a reset by the guid setter,
                // ClearDataCache or deserialization.
                if (_transitions == null)
                {
                    // No selected guids means no lookup into State, so an empty selection never
                    // touches State.StateBranches.
                    if (TransitionGuids.Count == 0)
                    {
                        _transitions = new List<BranchObject>();
                    }
                    else
                    {
                        BranchObject[] branches = State.StateBranches;
                        // Guids with no matching branch in the state are skipped and repeats
                        // collapse, so guids {A, A, X} with X unknown give one branch A. Order
                        // follows the guid list.
                        _transitions = TransitionGuids
                            .Select(guid => branches.FirstOrDefault(branch => branch.Guid == guid))
                            .Where(branch => branch != null)
                            .Distinct()
                            .ToList();
                    }
                }

                return _transitions;
            }
        }

        /// <summary>
        /// Комментарии
        /// </summary>
        public CommentInfo[] Comments
        {
            get => _comments ?? (_comments = Array.Empty<CommentInfo>());
            set => _comments = value;
        }

        /// <summary>
        /// Является ли выход из состояния завершающим задачу 
        /// </summary>
        [XmlIgnore]
        public bool IsCompleteTask
        {
            get
            {
                // The task ends if any selected branch ends the previous state; with no
                // transitions this is false.
                return Transitions.Any(branch => branch.EndPreviousState);
            }
        }

        #region Variables

        /// <summary>
        /// Переменные, которые будут записаны в объекты при завершении состояния.
        /// <para>Поддерживается только для тех состояний, в которых поддерживаются переменные вне раздела Script: <see cref="StateObject.IsVariablesSupported"/></para>
        /// <para>Используется для записи в финиширующий объект. Если поведению указан дочерний локальный объект, переменные будут записаны в оба объекта</para>
        /// </summary>
        [XmlIgnore]
        [Obsolete("Use UserVariables", true)]
        public ProcessVariableCollection Variables
        {
            get => UserVariables;
            set => throw new NotSupportedException();
        }

        /// <summary>
        /// Пользовательские переменные, которые будут записаны в объекты при завершении состояния.
        /// <para>Поддерживается только для тех состояний, в которых поддерживаются переменные вне раздела Script: <see cref="StateObject.IsVariablesSupported"/></para>
        /// <para>Это <see cref="ProcessVariable"/> коллекция <see cref="VariableChanges"/>, но с заполненными значениями</para>
        /// </summary>
        public ProcessVariableCollection VariableChanges
        {
            get;
            set;
        }

        /// <summary>
        /// Локальные переменные, которые будут записаны в локальные объекты при завершении состояния.
        /// <para>Поддерживается только для тех состояний, в которых поддерживаются переменные вне раздела Script: <see cref="StateObject.IsVariablesSupported"/></para>
        /// <para>Используется для записи в локальные объекты.</para>
        /// <para>Это <see cref="ProcessVariable"/> коллекция <see cref="VariableChangesEditor.LocalObjects"/>, но с заполненными значениями</para>
        /// </summary>
        public ProcessVariableCollection LocalVariableChanges
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Возвращает список введенных пользователем комментариев.
        /// </summary>
        /// <param name="onlyVisible">Возвращать ли только видимые комментарии.</param>
        /// <returns>Пары "пользователь - комментарий".</returns>
        public KeyValuePair<User, string>[] GetUserComments(bool onlyVisible)
        {
            // Checks the field, not the property, so reading comments never allocates the empty
            // array.
            if (_comments.IsNullOrEmpty())
                return Array.Empty<KeyValuePair<User, string>>();

            var comments = onlyVisible ? Comments.Where(o => o.Visible) : Comments;

            // Comments whose user is not found as a User or whose text is empty are dropped.
            return comments.Select(c => new KeyValuePair<User, string>(Connection.References.Users.Find(c.UserGuid) as User, c.Text)).Where(p => p.Key != null && !string.IsNullOrEmpty(p.Value)).ToArray();
        }

        internal T CreateProxySolution<T>(Func<ReferenceObject, MacroContext, T> creator, MacroContext context)
        {
            // With no selected guids the creator is never called and the default of T is returned.
            if (_transitionGuids.IsNullOrEmpty())
                return default;

            // Only the first resolved branch is used; if every guid failed to resolve the result
            // is the default of T.
            ReferenceObject transition = Transitions.FirstOrDefault();

            if (transition != null)
                return creator(transition, context);

            return default;
        }

        internal T CreateProxySolutions<T>(Func<IEnumerable<ReferenceObject>, MacroContext, T> creator, MacroContext context)
        {
            // Transitions never returns null, so the creator always runs, possibly with an empty
            // list.
            if (Transitions != null)
                return creator(Transitions, context);

            return default;
        }

        protected internal override void OnDeserialized(ServerConnection connection)
        {
            base.OnDeserialized(connection);

            // After deserialization a present list decides the flag: a non-empty list clears it,
            // an empty one is dropped back to null so NextObjects keeps returning null for "no
            // objects".
            if (IsEmptyNextObjects && _nextObjects != null)
            {
                if (_nextObjects.Count > 0)
                {
                    IsEmptyNextObjects = false;
                }
                else
                {
                    _nextObjects = null;
                }
            }
        }

        protected internal override void ClearDataCache(bool unregisterData)
        {
            base.ClearDataCache(unregisterData);

            // Only the derived branch list is dropped; the guids it is built from stay.
            _transitions = null; // Этот параметр кешируется на клиентской стороне
        }

        protected override void Copy(EventContextData data)
        {
            if (data is ExitStateContextData stateData)
            {
                // Копируем любые ссылки, так как это скорее всего копия для потока выполнения.
                _transitionGuids = stateData._transitionGuids;
                _nextUsers = stateData._nextUsers;
                _nextObjects = stateData._nextObjects;
                IsEmptyNextObjects = stateData.IsEmptyNextObjects;
                _transitions = stateData._transitions;
                _comments = stateData._comments;
            }

            // Base copy runs after the fields of this class are set.
            base.Copy(data);
        }
    }
}
