/*
 * Holds a process-event handler whose body is formula text, and turns that text into a
 * ProcessMacroExpression on every read of Expression. Validation, execution and display all go
 * through that expression. The Formula getter fills the field from pending serialized data first,
 * so every reader sees loaded text. During editing, a snapshot of the text supports restore and
 * change detection. FormulaData carries the text to XML, either written in place or as a
 * serialized string, and both forms are accepted on read.
 */
using System;
using System.Xml;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Macros.Processes;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Serialization;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Macros;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    /// <summary>
    /// Обработчик процессного события - формула. 
    /// </summary>
    public sealed class ProcessEventFormulaHandler : ProcessEventHandler
    {

        #region Внутренние поля класса

        /// <summary>
        /// Current formula text. The setter stores blank text as null, so null means there is no
        /// formula.
        /// </summary>
        private string _formula;
        /// <summary>
        /// Snapshot taken by CacheChangeableData. RestoreChangeableData writes it back and
        /// VerifyChanges compares against it.
        /// </summary>
        private string _cachedFormula;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Создает обработчик процессного события - формула.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="processEvent">Процессное событие, к которому привязан обработчик.</param>
        /// <param name="formula">Формула обработчика события.</param>
        /// <exception cref="ArgumentNullException">Выбрасывается когда не указано <paramref name="processEvent"/>.</exception>
        public ProcessEventFormulaHandler(ServerConnection connection, ProcessEvent processEvent, String formula)
            : base(connection, processEvent)
        {
            // Assigned directly rather than through the Formula setter, so the text is kept as
            // given and no change flag is raised.
            _formula = formula;
        }

        /// <summary>
        /// Создает обработчик процессного события - формула.
        /// </summary>
        /// <param name="connection">Соединение с сервером.</param>
        /// <param name="processEvent">Процессное событие, к которому привязан обработчик.</param>
        /// <exception cref="ArgumentNullException">Выбрасывается когда не указано <paramref name="processEvent"/>.</exception>
        internal ProcessEventFormulaHandler(ServerConnection connection, ProcessEvent processEvent)
            : base(connection, processEvent)
        {
        }

        /// <summary>
        /// Конструктор копирования.
        /// </summary>
        private ProcessEventFormulaHandler(ProcessEventFormulaHandler source)
            : this(source.Connection, source.Event, source.Formula)
        {
        }

        #endregion

        /// <summary>
        /// Возвращает или задает тект формулы обработчика события.
        /// </summary>
        public String Formula
        {
            get
            {
                // Reading triggers Deserialize while data is still pending, so _formula is filled
                // before it is returned.
                if (NeedDeserialization)
                {
                    Deserialize();
                }

                return _formula;
            }
            set
            {
                // Assignment without editing is refused only while serialized data is still
                // pending. Once the data is loaded, a non-editing assignment is accepted but does
                // not mark the handler changed.
                if (NeedDeserialization && !IsEditing)
                {
                    throw new InvalidOperationException(DOCs.Resources.Strings.Messages.ObjectIsNotEditingException);
                }

                // The raw value is compared before blank text is normalized below.
                if (_formula == value)
                {
                    return;
                }

                // Empty or whitespace-only text becomes null, so Expression and ToString treat it
                // as no formula.
                if (String.IsNullOrWhiteSpace(value))
                {
                    value = null;
                }

                _formula = value;

                if (IsEditing)
                {
                    IsChanged = true;
                }
            }
        }

        /// <summary>
        /// Возвращает процессный макрос.
        /// </summary>
        public ProcessMacroExpression Expression => ProcessMacroExpressionCreator.GetProcessMacroExpression(
            Formula, ProcessEventExtension.GetDefaultMacroProvider(Event), false, true);

        protected override void CacheChangeableData()
        {
            // Reads through the property so pending data is deserialized before the snapshot is
            // taken.
            _cachedFormula = Formula;
        }

        protected override void RestoreChangeableData()
        {
            // Goes through the setter, so the same null normalization and editing checks apply to
            // the restored text.
            Formula = _cachedFormula;
        }

        protected override Boolean VerifyChanges()
        {
            return Formula != _cachedFormula;
        }

        internal override ProcessEventHandler Copy()
        {
            // The copy constructor reads source.Formula, which deserializes the source first if
            // needed.
            return new ProcessEventFormulaHandler(this);
        }

        protected internal override MacroValidationResults Validate(EventContext context)
        {
            // When no expression is produced, empty results are returned instead of null.
            return Expression?.Validate() ?? MacroValidationResults.Empty;
        }

        protected internal override ProcessMacroExpression GetExpressionForValidate()
        {
            var expression = Expression;

            // Only text-form expressions are offered; other expressions and null yield null.
            return expression?.IsText == true ? expression : null;
        }

        /// <summary>
        /// Исполняет процессный макрос.
        /// </summary>
        /// <param name="context">Контекст процессного события для исполнения процессного макроса.</param>
        public sealed override void Execute(EventContext context)
        {
            Expression?.Calculate(context);
        }

        public override IconImage GetIcon()
        {
            return IconImage.Get("Script_small");
        }

        /// <summary>
        /// Преобразует обработчик процессного события - формула в строку.
        /// </summary>
        /// <returns>Обработчик процессного события - формула в высвет строки.</returns>
        public override String ToString()
        {
            // The escaped format wraps the localized formula label in single braces, used when no
            // expression exists.
            return Expression?.ToString() ?? String.Format("{{{0}}}", Resources.Strings.Texts.Formula);
        }

        private FormulaData CreateData()
        {
            return new FormulaData
            {
                Formula = Formula,
            };
        }

        protected override void WriteXmlCore(XmlWriter writer)
        {
            CreateData().WriteXml(writer);
        }

        protected override String Serialize()
        {
            return XmlSerializerManager.Serialize(CreateData(), Connection, true, true);
        }

        protected override Boolean ReadXmlCore(XmlReader reader)
        {
            FormulaData data;

            // New schema reads FormulaData in place; otherwise the element text holds a serialized
            // FormulaData string.
            if (DataAdapterXmlHelper.IsNewSchema(reader))
            {
                data = new FormulaData();
                data.ReadXml(reader);
            }
            else
            {
                String serializedHandler = reader.ReadString();
                data = XmlSerializerManager.Deserialize<FormulaData>(serializedHandler, Connection);
            }

            // Bypasses the setter, so its editing check and change flag do not apply while
            // loading.
            _formula = data.Formula;
            // The data is fully applied here, unlike the macro handler, which keeps it for
            // OnDeserialize and returns true.
            return false;
        }

        /// <summary>
        /// Nothing to do, because ReadXmlCore has already applied the formula.
        /// </summary>
        protected override void OnDeserialize()
        {
        }
    }
}
