/*
 * Holds a process-event handler that runs a referenced Macro at a named entry point, keeping both
 * the macro object and its Guid. Loading happens in two phases. ReadXmlCore only stores
 * MacroEntryPointData in _data. OnDeserialize then looks the Guid up in
 * Connection.References.Macros and sets Macro and EntryPoint. Until that lookup succeeds, the data
 * stays pending, and MacroGuid still reports the stored Guid. Validate and Execute reload a macro
 * marked not actual before using it. The editing snapshot covers only EntryPoint; the macro itself
 * is not part of restore or change detection.
 */
using System;
using System.Text;
using System.Xml;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Serialization;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    /// <summary>
    /// Обработчик процессного события - макрос. 
    /// </summary>
    public sealed class ProcessEventMacroHandler : ProcessEventHandler
    {

        #region Внутренние поля класса

        /// <summary>
        /// Resolved macro. It may be null while only MacroGuid is known, or when the public
        /// constructor was given no macro.
        /// </summary>
        private Macro _macro;
        /// <summary>
        /// May hold null, but the getter turns null into an empty string and stores that.
        /// </summary>
        private String _entryPoint;
        private String _cachedEntryPoint;
        /// <summary>
        /// True only inside the public constructor, so the assignments made there do not raise
        /// IsChanged.
        /// </summary>
        private readonly Boolean _isInitializing;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ProcessEventMacroHandler"/>.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="processEvent">Процессное событие, к которому привязан обработчик.</param>
        /// <param name="macro">Макрос.</param>
        /// <param name="entryPoint">Точка фоход в макросе.</param>
        /// <exception cref="ArgumentNullException">Выбрасывается когда <paramref name="macro"/> или <paramref name="processEvent"/> не указаны.</exception>
        public ProcessEventMacroHandler(ServerConnection connection, ProcessEvent processEvent, Macro macro, String entryPoint)
            : base(connection, processEvent)
        {
            _isInitializing = true;

            try
            {
                // With a null macro, the handler keeps Guid.Empty and an empty entry point.
                if (macro != null)
                {
                    MacroGuid = macro.Guid;
                    Macro = macro;
                    // A null entry point is stored as empty.
                    EntryPoint = entryPoint ?? String.Empty;
                }
            }
            finally
            {
                // The finally block clears the flag even if a setter throws.
                _isInitializing = false;
            }
        }

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="ProcessEventMacroHandler"/>.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="processEvent">Процессное событие, к которому привязан обработчик.</param>
        /// <exception cref="ArgumentNullException">Выбрасывается когда <paramref name="connection"/> или <paramref name="processEvent"/> не указаны.</exception>
        internal ProcessEventMacroHandler(ServerConnection connection, ProcessEvent processEvent)
            : base(connection, processEvent)
        {
        }

        /// <summary>
        /// Конструктор копирования.
        /// </summary>
        private ProcessEventMacroHandler(ProcessEventMacroHandler source)
            : this(source.Connection, source.Event, source.Macro, source.EntryPoint)
        {
            // The this(...) call reads source.Macro and source.EntryPoint, which may deserialize
            // the source first. Copying _data lets a copy of a still-unresolved handler try the
            // lookup itself later.
            _data = source._data;
        }

        #endregion

        /// <summary>
        /// Возвращает уникальный идентификатор макроса.
        /// </summary>
        public Guid MacroGuid { get; private set; }

        /// <summary>
        /// Возвращает или задает макрос.
        /// </summary>
        public Macro Macro
        {
            get
            {
                if (NeedDeserialization)
                {
                    Deserialize();
                }
                return _macro;
            }
            private set
            {
                // Assigning the current value does nothing, so MacroGuid is not touched.
                if (_macro == value)
                {
                    return;
                }
                // The Guid follows the object. Setting null resets it to Guid.Empty.
                MacroGuid = value?.Guid ?? Guid.Empty;
                _macro = value;
            }
        }

        /// <summary>
        /// Возвращает или задает имя функции - точки входа. 
        /// </summary>
        public String EntryPoint
        {
            get
            {
                if (NeedDeserialization)
                {
                    Deserialize();
                }
                // Never returns null. For example, a null field becomes "" and is kept.
                return _entryPoint ?? (_entryPoint = String.Empty);
            }
            set
            {
                if (_entryPoint == value)
                {
                    return;
                }

                // Null and empty count as the same value, so switching between them is a no-op and
                // sets no flag.
                if (String.IsNullOrEmpty(_entryPoint) && String.IsNullOrEmpty(value))
                {
                    return;
                }

                _entryPoint = value;

                // The flag is raised only outside editing and initialization. While editing,
                // VerifyChanges compares against _cachedEntryPoint instead.
                if (!IsEditing && !_isInitializing)
                {
                    IsChanged = true;
                }
            }
        }

        #region Реализация ProcessEventHandler

        protected override void CacheChangeableData()
        {
            // Only the entry point is snapshotted; the macro is not restored or compared.
            _cachedEntryPoint = EntryPoint;
        }

        protected override void RestoreChangeableData()
        {
            EntryPoint = _cachedEntryPoint;
        }

        protected override Boolean VerifyChanges()
        {
            return _cachedEntryPoint != EntryPoint;
        }

        internal override ProcessEventHandler Copy()
        {
            return new ProcessEventMacroHandler(this);
        }

        protected internal override MacroValidationResults Validate(EventContext context)
        {
            // With no resolved macro there is nothing to validate, so empty results are returned.
            if (Macro == null)
            {
                return MacroValidationResults.Empty;
            }

            // Reload is tried only for a macro marked not actual. The reloaded object goes through
            // the private setter, which also updates MacroGuid.
            if (Macro.IsNotActual && Macro.Reload(out ReferenceObject reloaded) && reloaded != null)
            {
                Macro = (Macro)reloaded;
            }

            return Macro.Validate();
        }

        /// <summary>
        /// Исполняет макрос.
        /// </summary>
        /// <param name="context">Контекст процессного события для исполнения макроса.</param>
        public sealed override void Execute(EventContext context)
        {
            if (Macro == null)
            {
                return;
            }

            if (Macro.IsNotActual && Macro.Reload(out ReferenceObject reloaded) && reloaded != null)
            {
                Macro = (Macro) reloaded;
            }

            // The entry point may be an empty string.
            Macro.Run(context, EntryPoint);
        }

        public override IconImage GetIcon()
        {
            return IconImage.Get("Script_small");
        }

        /// <summary>
        /// Преобразует обработчик процессного события в строку.
        /// </summary>
        /// <returns>Обработчик процессного события высвет строки.</returns>
        public override String ToString()
        {
            StringBuilder builder = new StringBuilder();

            if (Macro != null)
            {
                // For example, a macro shown as "M" with entry point "Main" gives "M.Main";
                // without an entry point, just "M".
                builder.Append(Macro);

                if (!String.IsNullOrEmpty(EntryPoint))
                {
                    builder.Append('.').Append(EntryPoint);
                }
            }
            else
            {
                // An unresolved macro is shown by its Guid through a localized message.
                builder.Append(String.Format(DOCs.Resources.Strings.Messages.MacroNotFound, MacroGuid));
            }

            return builder.ToString();
        }

        #endregion

        #region Сериализация

        private MacroEntryPointData CreateData()
        {
            MacroEntryPointData data = new MacroEntryPointData();

            // Fields are filled only when a macro is resolved; otherwise the data keeps its
            // default values.
            if (Macro != null)
            {
                data.EntryPoint = EntryPoint;
                data.MacroGuid = Macro.Guid;
            }

            return data;
        }

        protected override void WriteXmlCore(XmlWriter writer)
        {
            CreateData().WriteXml(writer);
        }

        protected override String Serialize()
        {
            return XmlSerializerManager.Serialize(CreateData(), Connection, true, true);
        }

        private MacroEntryPointData _data;

        protected override Boolean ReadXmlCore(XmlReader reader)
        {
            // New schema reads MacroEntryPointData in place; otherwise the element text holds a
            // serialized string.
            if (DataAdapterXmlHelper.IsNewSchema(reader))
            {
                _data = new MacroEntryPointData();
                _data.ReadXml(reader);
            }
            else
            {
                String serializedHandler = reader.ReadString();
                _data = XmlSerializerManager.Deserialize<MacroEntryPointData>(serializedHandler, Connection);
            }

            // The data is only stored here; applying it is left to OnDeserialize.
            return true;
        }

        protected override void OnDeserialize()
        {
            MacroEntryPointData data = _data;

            if (data == null)
            {
                return;
            }

            MacroGuid = data.MacroGuid;

            // The Guid is always taken from the data, but Macro and EntryPoint are set only when
            // the macro is found. Otherwise _data is kept for a later attempt.
            if (Connection.References.Macros.Find(data.MacroGuid) is Macro macro)
            {
                Macro = macro;
                EntryPoint = data.EntryPoint ?? String.Empty;
                // Cleared only after a successful lookup, so the pending data is not applied
                // twice.
                _data = null;
            }
        }

        #endregion
    }
}
