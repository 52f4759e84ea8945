/*
 * Abstract base for handlers attached to a process event, where a static factory table turns a
 * concrete handler type into an instance bound to a server connection and event, and subclasses
 * supply the editing, validation, execution and serialization hooks. Editing runs BeginChanges,
 * then EndChanges or CancelChanges: BeginChanges caches data, EndChanges asks VerifyChanges
 * through HaveChanges and latches IsChanged, and CancelChanges restores the cache. Reading XML
 * only records, through ReadXmlCore, whether deserialization is still pending, and subclasses
 * later call Deserialize to run OnDeserialize under a lock. Writing emits either a new-schema
 * element named after the concrete type or an older Handler element with a Type attribute and the
 * text from Serialize.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Resources.Enums;
using SelroLia.DOCs.Resources.Enums.ProcessEvents;
using SelroLia.DOCs.Resources.Images.ProcessEvents;
using Strings = SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    public abstract class ProcessEventHandler : IXmlSerializable
    {
        private const string _handlerString = "Handler";
        private const string _typeString = "Type";

        protected readonly object _deserializeSync = new object();

        internal static readonly string[] TypeNames =
        {
            "ProcessEventFormulaHandler", "ProcessEventMacroHandler", "ProcessEventExpressionVariableHandler",
            "ProcessEventConnectedPropertyVariableHandler", "ProcessEventParameterPathVariableHandler", "ProcessEventValueVariableHandler",
        };

        /// <summary>
        /// Maps each concrete handler type to its constructor. Create looks up the exact runtime
        /// type, so a type missing from this table makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<Type, Func<ServerConnection, ProcessEvent, ProcessEventHandler>> _creators = new Dictionary<Type, Func<ServerConnection, ProcessEvent, ProcessEventHandler>>
        {
            { typeof(ProcessEventFormulaHandler), (c, e) => new ProcessEventFormulaHandler(c, e) },
            { typeof(ProcessEventMacroHandler), (c, e) => new ProcessEventMacroHandler(c, e) },
            { typeof(ProcessEventExpressionVariableHandler), (c, e) => new ProcessEventExpressionVariableHandler(c, e) },
            { typeof(ProcessEventConnectedPropertyVariableHandler), (c, e) => new ProcessEventConnectedPropertyVariableHandler(c, e) },
            { typeof(ProcessEventParameterPathVariableHandler), (c, e) => new ProcessEventParameterPathVariableHandler(c, e) },
            { typeof(ProcessEventValueVariableHandler), (c, e) => new ProcessEventValueVariableHandler(c, e) }
        };

        protected internal ProcessEventHandler(ServerConnection connection, ProcessEvent processEvent)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            Event = processEvent ?? throw new ArgumentNullException(nameof(processEvent));
        }

        /// <summary>
        /// Copies the connection, the change, editing and deserialization flags, and the event
        /// reference. Any data cached by CacheChangeableData belongs to subclasses and is not
        /// handled here.
        /// </summary>
        protected ProcessEventHandler(ProcessEventHandler source)
        {
            Connection = source.Connection;

            _isChanged = source._isChanged;
            IsEditing = source.IsEditing;
            NeedDeserialization = source.NeedDeserialization;

            Event = source.Event;
        }

        internal static ProcessEventHandler Create(Type type, ServerConnection connection, ProcessEvent processEvent) => _creators[type](connection, processEvent);

        /// <summary>
        /// Получает подключение к серверу DOCs.
        /// </summary>
        public ServerConnection Connection { get; }

        /// <summary>
        /// Получает признак редактирования объекта обработчика события процесса.
        /// </summary>
        public bool IsEditing { get; private set; }

        private bool _isChanged;

        /// <summary>
        /// Получает или задает признак изменения обработчика события процесса.
        /// </summary>
        public virtual bool IsChanged
        {
            get => _isChanged;
            internal set
            {
                // The setter is a latch: once the flag is true, later assignments, including
                // false, are ignored. Only SetChanged(bool) writes the field directly and can
                // clear it.
                if (_isChanged)
                    return;

                _isChanged = value;
            }
        }

        /// <summary>
        /// Получает признак необходимости десериализации объекта из XML.
        /// </summary>
        protected bool NeedDeserialization { get; private set; }

        /// <summary>
        /// Получает событие процесса, обработчиком которого является объект.
        /// </summary>
        public ProcessEvent Event { get; }

        /// <summary>
        /// Выполняет подготовку объекта перед началом редактирования.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Объект уже находится в состоянии редактирования.
        /// </exception>
        public virtual void BeginChanges()
        {
            if (IsEditing)
                throw new InvalidOperationException(Strings.Messages.ObjectIsAlreadyEditingException);

            // The flag is raised before caching, so if CacheChangeableData throws, the object
            // stays marked as editing.
            IsEditing = true;

            CacheChangeableData();
        }

        /// <summary>
        /// Сохраняет изменения объекта.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Объект не находится в состоянии редактирования.
        /// </exception>
        public virtual void EndChanges()
        {
            if (!IsEditing)
                throw new InvalidOperationException(Strings.Messages.ObjectIsNotEditingException);

            // HaveChanges returns false unless IsEditing is true, so it must run before the flag
            // is cleared below; reversing the order would never report changes.
            if (HaveChanges())
                IsChanged = true;

            IsEditing = false;
        }

        /// <summary>
        /// Отменяет изменения объекта.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// Объект не находится в состоянии редактирования.
        /// </exception>
        public virtual void CancelChanges()
        {
            if (!IsEditing)
                throw new InvalidOperationException(Strings.Messages.ObjectIsNotEditingException);

            // Cached data is restored, but IsChanged is left alone, so changes committed by an
            // earlier EndChanges stay flagged.
            RestoreChangeableData();

            IsEditing = false;
        }

        /// <summary>
        /// Определяет, был ли объект изменён.
        /// </summary>
        /// <returns>
        /// Значение <c>true</c> если объект был изменён; в противном случае — <c>false</c>.
        /// </returns>
        public virtual bool HaveChanges()
        {
            // Short-circuits, so VerifyChanges is only consulted while editing; outside editing
            // the result is always false.
            return IsEditing && VerifyChanges();
        }

        protected void Deserialize()
        {
            try
            {
                // The lock prevents concurrent OnDeserialize calls on the same instance, and the
                // finally block clears NeedDeserialization even when OnDeserialize throws.
                lock (_deserializeSync)
                {
                    OnDeserialize();
                }
            }
            finally
            {
                NeedDeserialization = false;
            }
        }

        /// <summary>
        /// Returns null by default; subclasses may override it to supply an expression.
        /// </summary>
        protected internal virtual ProcessMacroExpression GetExpressionForValidate() => null;

        protected abstract void CacheChangeableData();

        protected abstract void RestoreChangeableData();

        protected abstract bool VerifyChanges();

        protected abstract void OnDeserialize();

        protected abstract string Serialize();

        public abstract IconImage GetIcon();

        protected internal abstract MacroValidationResults Validate(EventContext context);

        public abstract void Execute(EventContext context);

        internal void ReadXml(XmlReader reader)
        {
            // An empty element or one not named Handler is skipped without moving the reader,
            // leaving NeedDeserialization unchanged; otherwise ReadXmlCore's result becomes the
            // pending flag.
            if (reader.IsEmptyElement || reader.Name != _handlerString)
                return;

            NeedDeserialization = ReadXmlCore(reader);
        }

        internal void WriteXml(XmlWriter writer)
        {
            // In the new schema the element name is the runtime class name, for example
            // ProcessEventMacroHandler, and its content comes from WriteXmlCore.
            if (DataAdapterXmlHelper.IsNewSchema(writer))
            {
                writer.WriteStartElement(GetType().Name);

                WriteXmlCore(writer);

                writer.WriteEndElement();
            }
            else
            {
                writer.WriteStartElement(_handlerString);

                try
                {
                    writer.WriteAttribute(_typeString, StringsHelper.GetTypeName(GetType()));

                    string handlerAdditionalString;

                    // A null result or any exception from Serialize becomes empty text, so the
                    // Handler element is still written with its Type attribute.
                    try
                    {
                        handlerAdditionalString = Serialize() ?? string.Empty;
                    }
                    catch
                    {
                        handlerAdditionalString = string.Empty;
                    }

                    writer.WriteString(handlerAdditionalString);
                }
                finally
                {
                    // Closes the element even if writing the attribute or text throws, keeping the
                    // writer's nesting balanced.
                    writer.WriteEndElement();
                }
            }
        }

        /// <summary>
        /// The base implementation always throws NotSupportedException; only subclasses that
        /// override it can be copied.
        /// </summary>
        internal virtual ProcessEventHandler Copy() => throw new NotSupportedException();

        /// <summary>
        /// Forces the flag to true through the virtual overload, which, unlike the IsChanged
        /// setter, writes the field directly and so can also reset it to false.
        /// </summary>
        public void SetChanged() => SetChanged(true);

        internal virtual void SetChanged(bool value) => _isChanged = value;

        /// <summary>
        /// No schema is provided; reading and writing are handled entirely by the internal methods.
        /// </summary>
        XmlSchema IXmlSerializable.GetSchema() => null;

        void IXmlSerializable.ReadXml(XmlReader reader) => ReadXml(reader);

        void IXmlSerializable.WriteXml(XmlWriter writer) => WriteXml(writer);

        protected abstract bool ReadXmlCore(XmlReader reader);

        protected abstract void WriteXmlCore(XmlWriter writer);
    }
}
