/*
 * Carries the data recorded when a user state is exited. It extends the base exit data with the
 * executing user and the decision time. The executor is stored as a GUID, which is the XML
 * attribute, and is resolved lazily into a cached User object. The two executor setters keep the
 * GUID and the cache consistent. ClearDataCache drops only the cached object, so the next read
 * resolves it again from the GUID. Create builds a filled instance stamped with the current local
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Macros.ObjectModel.Types;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.Processes.Events.Contexts.Data
{
    [Serializable]
    [UnregisterProperty("Solutions")]
    public class ExitUserStateContextData : ExitStateContextData
    {
        #region Fields

        /// <summary>
        /// Persisted identity of the executor; Guid.Empty means there is no executor, and Executor
        /// then stays null without any lookup.
        /// </summary>
        private Guid _executorGuid;
        private User _executor;

        #endregion

        #region .ctor

        public ExitUserStateContextData()
            : base()
        {
        }

        public ExitUserStateContextData(StateObject state)
            : base(state)
        {
        }

        public ExitUserStateContextData(StateObject state, ActiveActionReferenceObject activeAction)
            : base(state, activeAction)
        {
        }

        public ExitUserStateContextData(StateObject state, ProcessActionContextData data)
            : base(state, data)
        {
        }

        protected ExitUserStateContextData(ExitUserStateContextData data)
            : base(data)
        {
        }

        #endregion

        #region Properties

        [XmlIgnore]
        public User Executor
        {
            get
            {
                // The lookup runs only when nothing is cached and a GUID exists; if Find yields
                // something that is not a User, the cast gives null and the lookup repeats on
                // every read.
                if (_executor == null && _executorGuid != Guid.Empty)
                {
                    _executor = Connection.References.Users.Find(_executorGuid) as User;
                }
                return _executor;
            }
            set
            {
                _executor = value;
                // Assigning null also resets the GUID to Guid.Empty, so the two fields never
                // disagree.
                _executorGuid = _executor?.Guid ?? Guid.Empty;
            }
        }

        [XmlAttribute]
        public Guid ExecutorGuid
        {
            get
            {
                return _executorGuid;
            }
            set
            {
                // An unchanged GUID keeps the cached User, avoiding a needless repeat lookup.
                if (_executorGuid == value)
                    return;

                _executorGuid = value;
                // Dropping the cache forces the next Executor read to resolve the new GUID.
                _executor = null;
            }
        }

        [XmlAttribute]
        public DateTime MakeDecisionTime
        {
            get;
            set;
        }

        #endregion

        #region Methods

        public string GetUserComment()
        {
            // Returns the text of the first visible comment whose UserGuid equals the executor's
            // GUID; null when there are no comments or none match.
            return _comments?.Where(c => c.UserGuid == ExecutorGuid && c.Visible).Select(c => c.Text).FirstOrDefault();
        }

        public KeyValuePair<User, string>[] GetUserComments()
        {
            return GetUserComments(false);
        }

        internal T CreateProxyExecutor<T>(Func<User, MacroContext, T> creator, MacroContext context)
        {
            // Reading Executor may trigger the lookup; with no executor the creator is never
            // called and default(T) is returned, which is null for reference types.
            if (Executor != null)
                return creator(Executor, context);

            return default(T);
        }

        protected internal override void ClearDataCache(bool unregisterData)
        {
            base.ClearDataCache(unregisterData);

            // The GUID survives, so the executor can still be re-resolved later.
            _executor = null;
        }

        protected override void Copy(EventContextData data)
        {
            // Executor fields are copied only from the same type; the base copy runs for any
            // source.
            if (data is ExitUserStateContextData t)
            {
                _executorGuid = t._executorGuid;
                _executor = t._executor;
                MakeDecisionTime = t.MakeDecisionTime;
            }

            base.Copy(data);
        }

        #endregion

        #region Static methods

        internal static ExitUserStateContextData Create(StateObject state, ActiveActionReferenceObject activeAction, IReadOnlyCollection<Guid> transitions,
            IReadOnlyCollection<ObjectInfo> nextObjects, IReadOnlyCollection<NextUserInfo> nextUsers, ProcessVariableCollection variableChanges,
            ProcessVariableCollection localVariableChanges, User executor, IReadOnlyCollection<CommentInfo> comments)
        {
            // Null collections stay null; Executor is set in the initializer, so the GUID follows
            // it, and StateClassGuid is always cleared.
            return new ExitUserStateContextData(state, activeAction)
            {
                TransitionGuids = transitions != null ? transitions.TakeList() : null,
                NextObjects = nextObjects != null ? nextObjects.TakeList() : null,
                NextUsers = nextUsers != null ? nextUsers.TakeList() : null,
                VariableChanges = variableChanges,
                LocalVariableChanges = localVariableChanges,
                Executor = executor,
                Comments = CommentInfo.Check(comments),
                MakeDecisionTime = DateTime.Now,
                StateClassGuid = Guid.Empty
            };
        }

        #endregion
    }
}
