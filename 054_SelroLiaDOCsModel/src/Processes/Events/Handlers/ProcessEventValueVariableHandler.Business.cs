/*
 * Holds a process-event handler that assigns a fixed value to a process variable and carries that
 * value through editing, copying, display and XML round-trips. Serialized form arrives through
 * ReadXmlCore into _data and is turned into the variable and _value lazily by OnDeserialize, which
 * is triggered from the Value accessors when NeedDeserialization is set. Editing works by caching
 * the value, comparing it later in VerifyChanges and restoring it on cancel. When the event runs,
 * CalculateVariableValue returns Value unchanged, and Validate reports no errors.
 */
#nullable enable

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Serialization;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Variables;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    /// <summary>
    /// Обработчик переменной, в которую передается значение.
    /// </summary>
    public sealed class ProcessEventValueVariableHandler : ProcessEventVariableHandler
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="connection">Соединение с сервером, с которым связан процесс.</param>
        /// <param name="processEvent">Событие, которому принадлежит обработчик.</param>
        /// <param name="variable">Переменная, в которую передается значение.</param>
        /// <param name="value">Передаваемое значение.</param>
        /// <exception cref="ArgumentNullException"><paramref name="variable"/> = <see langword="null"/></exception>
        public ProcessEventValueVariableHandler(ServerConnection connection, ProcessEvent processEvent, ProcessVariable variable, object? value)
            : base(connection, processEvent, variable)
        {
            // While the flag is set, the initial assignment through the Value setter does not mark
            // a freshly built handler as changed.
            _isInitializing = true;
            try
            {
                Value = value;
            }
            finally
            {
                _isInitializing = false;
            }
        }

        // Вызывается для создания обработчика при десериализации
        internal ProcessEventValueVariableHandler(ServerConnection connection, ProcessEvent processEvent)
            : base(connection, processEvent)
        {
        }

        // Вызывается для создания копии обработчика
        private ProcessEventValueVariableHandler(ProcessEventValueVariableHandler source)
            : base(source)
        {
            _value = source._value;
            // The pending _data is copied too, so a copy made before deserialization can still
            // deserialize on its own first access.
            _isInitializing = source._isInitializing;
            _data = source._data;
        }

        /// <summary>
        /// Получает передаваемое значение.
        /// </summary>
        /// <returns>Передаваемое значение.</returns>
        public object? Value
        {
            get
            {
                // Deserialization is lazy, so any read may first rebuild the variable and value
                // from the stored _data.
                if (NeedDeserialization)
                    Deserialize();

                return _value;
            }
            set
            {
                if (NeedDeserialization)
                    Deserialize();

                // The static Equals treats two nulls as equal and compares arrays by reference, so
                // assigning a new array instance counts as a change even if its items match.
                if (Equals(_value, value))
                    return;

                _value = value;

                // During editing the change is instead detected by VerifyChanges against the
                // cached value.
                if (!IsEditing && !_isInitializing)
                    IsChanged = true;
            }
        }

        /// <summary>
        /// Сохраняет данные, которые будут изменяться при редактировании обработчика.
        /// </summary>
        protected override void CacheChangeableData()
        {
            // Reading through Value forces pending deserialization, so the cache always holds the
            // real value.
            _cachedValue = Value;
        }

        /// <summary>
        /// Восстанавливает данные, которые изменялись при редактировании обработчика.
        /// </summary>
        protected override void RestoreChangeableData()
        {
            Value = _cachedValue;
        }

        /// <summary>
        /// Определяет, были ли сделаны изменения с момента начала редактирования свойств.
        /// </summary>
        /// <returns>Признак наличия изменений.</returns>
        protected override bool VerifyChanges()
        {
            // Uses the same equality rule as the Value setter.
            return !Equals(_cachedValue, Value);
        }

        /// <inheritdoc/>
        internal override ProcessEventHandler Copy()
        {
            return new ProcessEventValueVariableHandler(this);
        }

        /// <inheritdoc/>
        protected internal override MacroValidationResults Validate(EventContext context)
        {
            // A constant value needs no macro checking, so every context yields an empty result.
            return MacroValidationResults.Empty;
        }

        /// <summary>
        /// Вычисляет значение переменной.
        /// </summary>
        /// <param name="context">Контекст обработки события.</param>
        protected override object? CalculateVariableValue(EventContext context)
        {
            return Value;
        }

        /// <summary>
        /// Получает строковое представление обработчика.
        /// </summary>
        public override string ToString()
        {
            return GetVariableLeftSideString() + " = " + GetStringValue();
        }

        // Возвращает строковое представление значения переменной
        private string GetStringValue()
        {
            // Both a null value and an array with no non-null items show as "null". Otherwise
            // items are joined with "; ", so an array holding 1 and 2 shows as "1; 2".
            if (Value == null)
                return "null";

            if (Variable.IsArray)
            {
                var array = Value as IEnumerable;
                // OfType skips null items, so an array holding only nulls also shows as "null".
                if (array == null || !array.OfType<object>().Any())
                    return "null";

                return string.Join("; ", array.OfType<object>().Select(GetValueDisplayString));
            }

            return GetValueDisplayString(Value);
        }

        // Возвращает строковое представление одного значения
        private string GetValueDisplayString(object value)
        {
            // Offsets may arrive either as typed values or as their string form, and both get the
            // same display text. Other types, or strings that fail to parse, fall back to
            // ToString.
            if (Variable?.Type == typeof(DateTimeParameterOffset))
            {
                if (value is DateTimeParameterOffset dateTimeParameterOffset)
                    return DateTimeParameterOffsetExtensions.GetDisplayText(dateTimeParameterOffset);

                if (value is string stringValue && DateTimeParameterOffset.TryParse(stringValue, out dateTimeParameterOffset))
                    return DateTimeParameterOffsetExtensions.GetDisplayText(dateTimeParameterOffset);
            }

            return value.ToString();
        }

        #region Сериализация

        /// <summary>
        /// Builds the serializable form. Array values become "&lt;Array&gt;" wrapping one
        /// "&lt;Item&gt;" element per non-null item, each filled by the variable's own
        /// SerializeValue. Scalars are serialized directly, and null stays null.
        /// </summary>
        private VariableValueHandlerData CreateData()
        {
            string? stringValue = null;

            if (Variable.IsArray)
            {
                if (Value is IEnumerable array)
                {
                    var serializedItems = array.OfType<object>().Select(e => Variable.SerializeValue(e)).Select(s => "<Item>" + s + "</Item>");
                    stringValue = string.Join(string.Empty, serializedItems);
                }

                // The wrapper is written even when the value is not enumerable, giving
                // "<Array></Array>", which DeserializeArray reads back as an empty array.
                stringValue = "<Array>" + stringValue + "</Array>";
            }
            else if (Value != null)
            {
                stringValue = Variable.SerializeValue(Value);
            }

            return new VariableValueHandlerData(Variable)
            {
                Value = stringValue,
                IsChild = IsChild
            };
        }

        /// <inheritdoc/>
        protected override void WriteXmlCore(XmlWriter writer)
        {
            CreateData().WriteXml(writer);
        }

        /// <inheritdoc/>
        protected override string Serialize()
        {
            return XmlSerializerManager.Serialize(CreateData(), Connection, true, true);
        }

        /// <inheritdoc/>
        protected override bool ReadXmlCore(XmlReader reader)
        {
            // Two stored layouts are accepted. The new schema is read element by element, while
            // the older one holds the whole data object as serialized XML text.
            if (DataAdapterXmlHelper.IsNewSchema(reader))
            {
                _data = new VariableValueHandlerData();
                _data.ReadXml(reader);
            }
            else
            {
                var xml = reader.ReadString();
                _data = XmlSerializerManager.Deserialize<VariableValueHandlerData>(xml, Connection, true);
            }

            // Only stores the raw data here. Turning it into the variable and value waits until
            // OnDeserialize runs on first access.
            return true;
        }

        /// <summary>
        /// Reverses the array form from CreateData. It returns null if the root element is missing
        /// or is not "Array", and it ignores child elements not named "Item".
        /// </summary>
        private Array? DeserializeArray(string? stringValue)
        {
            var rootElement = XDocument.Parse(stringValue)?.Root;
            if (rootElement == null || rootElement.Name != "Array")
                return null;

            var objects = new List<object?>();
            foreach (var item in rootElement.Elements().Where(e => e.Name == "Item"))
            {
                object? value;
                try
                {
                    // An item whose content is a nested element is passed on as that element's
                    // XML. Otherwise the item's text is used.
                    var objectString = item.Elements().Any() ? item.Elements().FirstOrDefault()?.ToString() : item.Value;
                    value = _variable.DeserializeValue(objectString);
                }
                catch
                {
                    // An item that cannot be deserialized becomes null instead of failing the
                    // whole array.
                    value = null;
                }

                objects.Add(value);
            }

            // The array's element type is the variable's Type. Null slots are left at that type's
            // default, for example 0 for an int array.
            var result = Array.CreateInstance(_variable.Type, objects.Count);
            for (var i = 0; i < objects.Count; i++)
            {
                if (objects[i] != null)
                    result.SetValue(objects[i], i);
            }
            return result;
        }

        /// <inheritdoc/>
        protected override void OnDeserialize()
        {
            var data = _data;
            if (data == null)
                return;

            // The variable is rebuilt from the stored data before the value, because element type
            // and array-ness come from it.
            _variable = CreateVariable(data);
            IsChild = data.IsChild;

            object? value = null;
            if (_variable.IsArray)
            {
                try
                {
                    value = DeserializeArray(data.Value);
                }
                catch
                {
                    value = null;
                }
                finally
                {
                    // Any parse failure or unrecognised root leaves the variable holding an empty
                    // typed array, never null.
                    if (value == null)
                        value = Array.CreateInstance(_variable.Type, 0);
                }
            }
            else
            {
                value = _variable.DeserializeValue(data.Value);
            }
            _value = value;

            // Clearing the data after use means deserialization does not repeat, because the
            // method returns early while _data is null.
            _data = null;
        }

        #endregion

        private object? _value;
        /// <summary>
        /// Holds the value captured when editing starts. RestoreChangeableData and VerifyChanges
        /// both compare against it.
        /// </summary>
        private object? _cachedValue;

        private readonly bool _isInitializing;

        /// <summary>
        /// Holds serialized data read by ReadXmlCore until OnDeserialize consumes it. It is null
        /// once deserialized or when the handler was built directly.
        /// </summary>
        private VariableValueHandlerData? _data;
    }
}
