/*
 * Holds the runtime data of an active process action. This covers the bound action (looked up
 * lazily by guid), execution flags, progress, attached objects, user comments, runtime executors
 * and process variables. Copy constructors and CopyFrom/CopyStateFrom split copying into
 * persistent content versus runtime state, and CopyNew lets subclasses build their own copies.
 * ReadXml and WriteXml serialize a fixed sequence of attributes and child elements, with virtual
 * hooks so subclasses can append their own after the common ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.References.ActiveAction;
using SelroLia.DOCs.Model.References.ProcessActions;
using SelroLia.DOCs.Model.References.Procedures;
using SelroLia.DOCs.Model.References.Users;

namespace SelroLia.DOCs.Model.References.ActiveActions
{
    public class ActiveActionData : IXmlSerializable
    {
        private List<ObjectInfo> _objects;
        private Guid _actionGuid;
        /// <summary>
        /// Cache for Action; cleared whenever ActionGuid is assigned, and reloaded on the next
        /// Action get.
        /// </summary>
        internal ProcessActionReferenceObject _action;
        private TaskComment[] _comments;
        private List<Guid> _runtimeExecutors;
        private ProcessVariableCollection _variables;
        

        /// <summary>
        /// Defaults to true, and ReadXml also falls back to true when the attribute is absent.
        /// </summary>
        public bool IsStateExecuting { get; set; } = true;

        public ActiveActionData()
        {
        }

        public ActiveActionData(ServerConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        /// <summary>
        /// Copies connection, runtime executors, content via CopyFrom and the active action
        /// reference; NeedExit, Suspended, Progress and RuntimeTask keep their defaults here and
        /// are carried over only by CopyStateFrom.
        /// </summary>
        protected ActiveActionData(ActiveActionData data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            Connection = data.Connection;

            if (data._runtimeExecutors != null)
                _runtimeExecutors = data._runtimeExecutors.ToList();

            CopyFrom(data);
            SetActiveAction(data.ActiveAction);
        }


        public ServerConnection Connection { get; protected set; }


        internal ActiveActionReferenceObject ActiveAction { get; private set; }

        public Guid ActionGuid
        {
            get { return _actionGuid; }
            set
            {
                _actionGuid = value;
                _action = null;
            }
        }

        public ProcessActionReferenceObject Action
        {
            // Drops a cached action that reports IsNotActual, then looks the guid up in the
            // actions reference selected by the active action's storage process; with an empty
            // guid no lookup happens and null is returned.
            get
            {
                if (_action?.IsNotActual ?? false)
                    _action = null;

                if (_action == null && ActionGuid != Guid.Empty)
                {
                    ProcessActionsReference actionsReference = SelroLia.DOCs.Model.Processes.Events.ProcessesReferencesStorage
                        .GetActionsIfSystem(Connection, ActiveAction?.StorageProcess);

                    _action = actionsReference.Find(ActionGuid);
                }

                return _action;
            }
            set
            {
                // The guid must be assigned first because its setter clears _action; the cache is
                // then filled with the given object.
                ActionGuid = value != null ? value.Guid : Guid.Empty;
                _action = value;
            }
        }

        public bool NeedExit { get; set; }

        public bool Suspended { get; set; }

        public double Progress { get; set; }

        public List<ObjectInfo> ObjectsList
        {
            get { return _objects ?? (_objects = new List<ObjectInfo>()); }
            // Stores a copy of the assigned list; null resets it to a lazily created empty list.
            set { _objects = value?.ToList(); }
        }

        public TaskComment[] Comments
        {
            // Null is kept as an empty array on read, so callers never see null from this
            // property.
            get { return _comments ?? (_comments = Array.Empty<TaskComment>()); }
            set { _comments = value?.ToArray(); }
        }

        public int RuntimeTask { get; set; }

        public List<Guid> RuntimeExecutors
        {
            get { return _runtimeExecutors ?? (_runtimeExecutors = new List<Guid>()); }
            set { _runtimeExecutors = value?.ToList(); }
        }

        public ProcessVariableCollection Variables
        {
            // Created on first read with the current Connection, so reading it before a connection
            // is set builds the collection with a null connection.
            get { return _variables ?? (_variables = new ProcessVariableCollection(Connection)); }
            internal set { _variables = value; }
        }


        [Obsolete("Use GetReferenceObjects()")]
        [XmlIgnore]
        public IEnumerable<ReferenceObject> ReferenceObjectsList => GetReferenceObjects();

        public ReferenceObject[] GetReferenceObjects()
        {
            return GetReferenceObjects(true, false);
        }

        public ReferenceObject[] GetAppendantReferenceObjects()
        {
            return GetReferenceObjects(false, true);
        }

        public ReferenceObject[] GetAllReferenceObjects()
        {
            return GetReferenceObjects(true, true);
        }

        /// <summary>
        /// Keeps non-null entries whose IsEngaged flag matches a requested group: engaged ones when
        /// getEngaged, the rest when getAppendant, and both groups for GetAllReferenceObjects.
        /// </summary>
        private ReferenceObject[] GetReferenceObjects(bool getEngaged, bool getAppendant)
        {
            // Reads the field directly so an untouched instance returns an empty array without
            // creating the list.
            if (_objects.IsNullOrEmpty())
                return Array.Empty<ReferenceObject>();

            var objects = _objects
                .Where(info => info != null && (info.IsEngaged && getEngaged || !info.IsEngaged && getAppendant))
                .ToArray();

            // Null when no active action is set; that null is passed on to the lookup.
            var referencesStorage = ActiveAction?.Reference.Storage;

            return ObjectInfo.GetReferenceObjects(objects, Connection, referencesStorage);
        }

        public void AddComments(IEnumerable<TaskComment> comments)
        {
            if (comments == null)
                return;

            // Empty read-only collections return early without enumeration; other empty sequences
            // fall through and produce no change.
            if (comments is IReadOnlyCollection<TaskComment> collection && collection.Count == 0)
                return;

            // Skips null comments and those whose Guid already exists among the stored ones;
            // duplicates inside the incoming batch itself are not filtered against each other.
            var notContainsComments = comments
                .Where(c => c != null && !Comments.Any(i => i.Guid == c.Guid))
                .ToArray();

            if (notContainsComments.Length != 0)
                Comments = Comments.Concat(notContainsComments).ToArray();
        }

        public void AddObjects(IEnumerable<ObjectInfo> objects)
        {
            if (objects == null)
                return;

            if (objects is IReadOnlyCollection<ObjectInfo> collection && collection.Count == 0)
                return;

            // Works on the live list returned by the property, so changes apply to this instance
            // directly.
            List<ObjectInfo> list = ObjectsList;

            foreach (ObjectInfo info in objects)
            {
                int hashCode = info.GetHashCode();
                // Entries are matched by hash code only; for [A, B] and an incoming B2 with B's
                // hash code the list becomes [A, B2], with the replacement moved to the end.
                int index = list.FindIndex(obj => obj.GetHashCode() == hashCode);

                if (index > -1)
                    list.RemoveAt(index);

                list.Add(info);
            }
        }

        public User[] GetRuntimeExecutors()
        {
            return ProcessNativeManager.FindUsers(Connection, RuntimeExecutors).ToArray();
        }

        /// <summary>
        /// Собирает комментарии пользователей в строку
        /// </summary>
        /// <param name="procedure">Процедура</param>
        /// <param name="clearComments">Следует ли очистить коллекцию дображенных коментариев после сохранения строки</param>
        internal string BuildCommentString(ProcedureReferenceObject procedure, bool clearComments = true)
        {
            if (procedure == null)
                throw new ArgumentNullException(nameof(procedure));

            // AllPastTasts keeps comments regardless of the argument; NotAdd discards them and
            // yields no text; any other mode uses clearComments as passed.
            switch (procedure.RecordTypeCommenstInTask)
            {
                case ProcedureReferenceObject.RecordCommenstInTaskMode.AllPastTasts:
                    clearComments = false;
                    break;
                case ProcedureReferenceObject.RecordCommenstInTaskMode.NotAdd:
                    Comments = null;

                    return null;
            }

            // Captured before any clearing because it is printed in the header.
            int linksCount = Comments.Length;

            if (linksCount == 0)
                return null;

            List<TaskComment> comments = new List<TaskComment>(Comments);
            // Sorts a copy by creation date ascending; the stored array keeps its order.
            comments.Sort((x, y) => x.CreationDate.CompareTo(y.CreationDate));

            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < comments.Count; i++)
            {
                // Separates entries with an extra line break, giving a blank line between
                // comments.
                if (i > 0)
                    builder.AppendLine();

                TaskComment comment = comments[i];

                builder.Append(comment.User);

                // A default creation date omits the parenthesized time; otherwise it is shown
                // converted to local time.
                if (comment.CreationDate != default)
                    builder.Append(" (").Append(comment.CreationDate.ToLocalTime()).Append(')');

                builder.Append(':').AppendLine().Append(comment.Text).AppendLine();
            }

            string result = builder.ToString();

            // Clearing happens after the text is built, so the result still contains every
            // comment.
            if (clearComments)
                Comments = null;

            if (String.IsNullOrEmpty(result))
                return null;

            // Builds three line breaks, the comments caption, the count in parentheses, two more
            // line breaks and then the body; for 2 comments the header ends with " (2)".
            return String.Format("{1}{1}{1}{0} ({3}){1}{1}{2}",
                SelroLia.DOCs.Resources.Strings.Texts.CommentsText, Environment.NewLine, result, linksCount);
        }

        /// <summary>
        /// Copies only content: action guid and cached action, object and comment lists as new
        /// collections, and variables as a clone when non-empty; fields that are null in the source
        /// leave this instance's values untouched.
        /// </summary>
        public void CopyFrom(ActiveActionData data)
        {
            if (data == null)
                throw new ArgumentNullException(nameof(data));

            _actionGuid = data._actionGuid;
            _action = data._action;
            if (data._objects != null)
                _objects = data._objects.ToList();

            if (data._comments != null)
                _comments = data._comments.ToArray();

            if (data._variables != null && !data._variables.IsEmpty)
                _variables = (ProcessVariableCollection)data._variables.Clone();
        }

        /// <summary>
        /// Copies runtime state only; the executor list is replaced by a copy only when the source
        /// has one.
        /// </summary>
        internal void CopyStateFrom(ActiveActionData data)
        {
            NeedExit = data.NeedExit;
            IsStateExecuting = data.IsStateExecuting;
            Suspended = data.Suspended;
            Progress = data.Progress;
            RuntimeTask = data.RuntimeTask;

            if (data._runtimeExecutors != null)
                _runtimeExecutors = data._runtimeExecutors.ToList();
        }

        /// <summary>
        /// Subclasses override this to return their own type; this version yields a plain
        /// ActiveActionData.
        /// </summary>
        public virtual ActiveActionData CopyNew(EventContext context, StateObject state)
        {
            return new ActiveActionData(this);
        }

        /// <summary>
        /// Always produces the base type, so subclass-specific data is not carried over even when
        /// called on a subclass.
        /// </summary>
        public ActiveActionData CopyBase()
        {
            return new ActiveActionData(this);
        }

        internal void SetActiveAction(ActiveActionReferenceObject activeAction)
        {
            ActiveAction = activeAction;
        }

        public static ActiveActionData CreateFrom(ActiveActionData data)
        {
            return new ActiveActionData(data);
        }


        #region IXmlSerializable Members

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Advances to the next element named after the runtime type, so data must be read by the
        /// same class that wrote it; if no such element is found nothing is read.
        /// </summary>
        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            string typeName = GetType().Name;

            if (!reader.ReadToFollowing(typeName))
                return;

            try
            {
                ActionGuid = reader.GetGuidAttribute("ActionGuid");
                IsStateExecuting = reader.GetBoolAttribute("IsStateExecuting", true);
                NeedExit = reader.GetBoolAttribute("NeedExit");
                Suspended = reader.GetBoolAttribute("Suspended");
                Progress = reader.GetDoubleAttribute("Progress");
                RuntimeTask = reader.GetIntAttribute("RuntimeTask");

                // Subclass attributes are read while the reader is still on the start element,
                // before moving into children.
                ReadInnerAttributesXml(reader);

                // For an empty element the finally block also skips ReadEndElement, since
                // IsEmptyElement is still true.
                if (reader.IsEmptyElement)
                    return;

                reader.Read();

                // Child elements are matched in the fixed order ObjectsList, Comments,
                // RuntimeExecutors, Variables, then subclass elements, the order WriteXml uses;
                // each is optional, but one appearing out of this order is not read.
                if (reader.Name == "ObjectsList")
                {
                    reader.ReadList(elementXml =>
                    {
                        ObjectInfo info = XmlSerializerManager.Deserialize<ObjectInfo>(elementXml, Connection);

                        if (info != null)
                            ObjectsList.Add(info);
                    });
                }

                if (reader.Name == "Comments")
                {
                    List<TaskComment> taskComments = new List<TaskComment>();

                    reader.ReadList(elementXml =>
                    {
                        TaskComment taskComment = XmlSerializerManager.Deserialize<TaskComment>(elementXml, Connection);

                        if (taskComment != null)
                        {
                            // Deserialized comments get this instance's connection before being
                            // stored.
                            taskComment.Connection = Connection;
                            taskComments.Add(taskComment);
                        }
                    });

                    // Replaces any existing comments instead of merging with them.
                    Comments = taskComments.ToArray();
                }

                if (reader.Name == "RuntimeExecutors")
                    RuntimeExecutors.AddRange(reader.ReadGuidList());

                if (reader.Name == "Variables")
                {
                    // Replaces any existing variables with a new collection filled from the
                    // element.
                    _variables = new ProcessVariableCollection(Connection);
                    _variables.ReadXml(reader);
                }

                ReadInnerElementsXml(reader);
            }
            finally
            {
                // Consumes the closing tag of the type element when the reader is not on an empty
                // element.
                if (!reader.IsEmptyElement)
                    reader.ReadEndElement();
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            string typeName = GetType().Name;

            // The element is named after the runtime type, which ReadXml looks for.
            writer.WriteStartElement(typeName);

            writer.WriteAttribute("ActionGuid", ActionGuid);
            writer.WriteAttribute("IsStateExecuting", IsStateExecuting, true);
            writer.WriteAttribute("NeedExit", NeedExit);
            writer.WriteAttribute("Suspended", Suspended);
            writer.WriteAttribute("Progress", Progress);
            writer.WriteAttribute("RuntimeTask", RuntimeTask);

            WriteInnerAttributesXml(writer);

            writer.WriteList("ObjectsList", ObjectsList, oi => writer.WriteOuterXml(XmlSerializerManager.Serialize(oi, Connection)));
            writer.WriteList("Comments", Comments, c => writer.WriteOuterXml(XmlSerializerManager.Serialize(c, Connection)));
            writer.WriteList("RuntimeExecutors", RuntimeExecutors);

            // Variables are written only when non-empty; ReadXml treats the element as optional.
            if (_variables != null && !_variables.IsEmpty)
                DataAdapterXmlHelper.Write("Variables", writer, _variables);

            WriteInnerElementsXml(writer);

            writer.WriteEndElement();
        }

        #endregion


        /// <summary>
        /// Extension points called inside ReadXml and WriteXml after the common attributes and
        /// elements; the base versions do nothing.
        /// </summary>
        protected virtual void ReadInnerAttributesXml(XmlReader reader)
        {
        }

        protected virtual void ReadInnerElementsXml(XmlReader reader)
        {
        }

        protected virtual void WriteInnerAttributesXml(XmlWriter writer)
        {
        }

        protected virtual void WriteInnerElementsXml(XmlWriter writer)
        {
        }
    }
}
