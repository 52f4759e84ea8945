/*
 * Fills a process variable with the value found by following a reference path from the single
 * reference object in the event context. The path is kept in three forms: the parsed
 * ReferencePath, a Guid string and a display-name string. The Path setter keeps the two strings in
 * step with the parsed path. After deserialization only the strings are filled, so the Path getter
 * parses the Guid string on first access and keeps the result. Every public getter first applies
 * any pending deserialization, and both XML formats go through VariableReferencePathHandlerData.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Parameters;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Processes.Events.Contexts;
using SelroLia.DOCs.Model.Processes.Events.Contexts.Data;
using SelroLia.DOCs.Model.Processes.Events.Serialization;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.Processes.Objects.Exceptions;
using SelroLia.DOCs.Model.Processes.Parameters;
using SelroLia.DOCs.Model.Processes.Resources;
using SelroLia.DOCs.Model.Processes.Variables;
using SelroLia.DOCs.Model.Processes.Notification.ServerTasks.Data.Internal;
using SelroLia.DOCs.Model.References.Processes;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    /// <summary>
    /// Обработчик переменной, в которую передается значение пути к данным из параметра ссылки.
    /// </summary>
    public class ProcessEventParameterPathVariableHandler : ProcessEventVariableHandler
    {
        /// <summary>
        /// Конструктор.
        /// </summary>
        /// <param name="connection">Соединение с сервером, с которым связан процесс.</param>
        /// <param name="processEvent">Событие, которому принадлежит обработчик.</param>
        /// <param name="variable">Переменная, в которую передается значение.</param>
        /// <param name="path">Путь к данным, значение которых передается в переменную.</param>
        /// <exception cref="ArgumentNullException"><paramref name="variable"/> = <see langword="null"/></exception>
        public ProcessEventParameterPathVariableHandler(ServerConnection connection, ProcessEvent processEvent, ProcessVariable variable, ReferencePath path)
            : base(connection, processEvent, variable)
        {
            // Keeps the Path setter from marking the freshly created handler as changed; the
            // finally clears the flag even if the setter throws.
            _isInitializing = true;
            try
            {
                Path = path;
            }
            finally
            {
                _isInitializing = false;
            }
        }

        // Вызывается для создания обработчика при десериализации
        internal ProcessEventParameterPathVariableHandler(ServerConnection connection, ProcessEvent processEvent)
            : base(connection, processEvent)
        {
        }

        // Вызывается для создания копии обработчика
        protected ProcessEventParameterPathVariableHandler(ProcessEventParameterPathVariableHandler source)
            : base(source)
        {
            // Copies the stored strings, the parsed path and any data read from XML that
            // OnDeserialize has not yet applied.
            _referencePathGuid = source._referencePathGuid;
            _referencePathName = source._referencePathName;
            _path = source._path;
            _isInitializing = source._isInitializing;
            _data = source._data;
        }

        /// <summary>
        /// Получает путь к данным, значение которых передается в переменную.
        /// </summary>
        /// <returns>Путь к данным.</returns>
        public ReferencePath? Path
        {
            get
            {
                // Applies data read from XML before the fields are used; until then _path and the
                // strings may be empty.
                if (NeedDeserialization)
                    Deserialize();

                // After deserialization only the strings are set and _path is null, so the path is
                // parsed from the Guid string here and then kept.
                if (_path == null && !string.IsNullOrEmpty(_referencePathGuid))
                    _path = ReferencePath.Parse(_referencePathGuid, Connection);

                return _path;
            }
            set
            {
                // Assigning the same path object again changes nothing and raises no change flag.
                if (_path == value)
                    return;

                _path = value;

                if (_path == null)
                {
                    _referencePathGuid = null;
                    _referencePathName = null;
                }
                else
                {
                    // The Guid form is what the getter parses back; the name form is shown by
                    // ToString. CreateData saves both.
                    _referencePathGuid = _path.Serialize(ObjectSerializationMode.Guid, true);
                    _referencePathName = _path.Serialize(ObjectSerializationMode.Name, false);
                }

                // Changes made during an edit are not flagged here, and neither are changes made
                // during construction.
                if (!IsEditing && !_isInitializing)
                    IsChanged = true;
            }
        }

        /// <summary>
        /// Получает наименование пути к данным, значение которых извлекается.
        /// </summary>
        /// <returns>Путь к данным.</returns>
        public string? ReferencePathNameString
        {
            get
            {
                if (NeedDeserialization)
                    Deserialize();

                return _referencePathName;
            }
        }

        /// <summary>
        /// Получает путь к данным, значение которых извлекается, в виде массива Guid-ов.
        /// </summary>
        /// <returns>Путь к данным в виде текста.</returns>
        public string? ReferencePathGuidString
        {
            get
            {
                if (NeedDeserialization)
                    Deserialize();

                return _referencePathGuid;
            }
        }

        /// <inheritdoc/>
        protected override void CacheChangeableData()
        {
            // Remembers the current path so that an edit can be undone or compared. Reading Path
            // here also runs pending deserialization and parsing.
            _cachePath = Path;
        }

        /// <inheritdoc/>
        protected override void RestoreChangeableData()
        {
            // Goes through the setter, so the two path strings are rebuilt from the restored path.
            Path = _cachePath;
        }

        /// <inheritdoc/>
        protected override bool VerifyChanges()
        {
            // Compares the cached path with the current one using the != operator.
            return _cachePath != Path;
        }

        /// <inheritdoc/>
        internal override ProcessEventHandler Copy()
        {
            return new ProcessEventParameterPathVariableHandler(this);
        }

        /// <inheritdoc/>
        protected internal override MacroValidationResults Validate(EventContext context)
        {
            // The path is not checked, and validation reports no problems.
            return MacroValidationResults.Empty;
        }

        /// <summary>
        /// Вычисляет значение переменной.
        /// </summary>
        /// <param name="context">Контекст обработки события.</param>
        protected override object? CalculateVariableValue(EventContext context)
        {
            // Throws unless the context yields exactly one object. The returned value tells
            // whether the path ended at a parameter, an object or a collection.
            var value = GetSingleReferenceObject(context).GetObjectValue(Path);

            object? returnValue = null;

            // A single parameter yields its raw value and a single linked object yields the object
            // itself. Any other kind leaves null.
            if (value.IsParameter)
                returnValue = ((ParameterObjectValue) value).Value;
            else if (value.IsObject)
                returnValue = ((ReferenceObjectValue)value).Object;
            else if (value.IsCollection)
            {
                var arrayList = new List<object?>();

                // Items that are neither parameters nor objects are dropped, so the array can be
                // shorter than the collection.
                foreach (var item in (ObjectValueCollection) value)
                {
                    if (item.IsParameter)
                        arrayList.Add(((ParameterObjectValue)item).Value);
                    else if (item.IsObject)
                        arrayList.Add(((ReferenceObjectValue)item).Object);
                }

                // A collection becomes an object array; for example, three parameter items give an
                // array of length three.
                returnValue = arrayList.ToArray();
            }

            bool isCollection;
            // Converts only when the variable accepts the real type of the last path item.
            // Otherwise the raw value is returned, and Execute converts it again.
            if (Variable.CanConvertFrom(ParameterReferencePathValue.GetPathItemRealType(Path, out isCollection)))
                returnValue = Variable.ConvertFrom(returnValue);

            return returnValue;
        }

        // Возвращает объект ссылки в контексте события.
        private static ReferenceObject GetSingleReferenceObject(EventContext context)
        {
            // A context that is not a ProcessEventContext leaves contextData null and ends in the
            // InvalidOperationException below.
            var eventContext = context as ProcessEventContext;
            var contextData = eventContext?.Data;

            // Inside an action, exactly one of the action's listed objects must be engaged. The
            // exception carries the count and the names of the engaged objects; for example, two
            // engaged objects give a count of 2 and both names.
            if (contextData is ProcessActionContextData actionContext)
            {
                var actionData = actionContext.ActiveAction.GetData();

                var engagedObjectsCount = actionData.ObjectsList.Count(o => o.IsEngaged);
                if (engagedObjectsCount != 1)
                    throw new NumberOfObjectsNotEqualToOneException(engagedObjectsCount, actionData.ObjectsList.Where(o => o.IsEngaged).Select(o => o.ObjectName));

                // The resolved reference objects are counted separately, and they too must number
                // exactly one.
                var objects = actionData.GetReferenceObjects();
                if (objects.Length != 1)
                    throw new NumberOfObjectsNotEqualToOneException(objects.Length, objects);

                return objects[0];
            }

            // When a business process is being started, its own object list must hold exactly one
            // item.
            if (contextData is BaseStartingBusinessProcessContextData startingContext)
            {
                var objects = startingContext.Objects;
                if (objects.Length != 1)
                    throw new NumberOfObjectsNotEqualToOneException(objects.Length, objects);

                return objects.Single();
            }

            // Any other kind of context data is rejected.
            throw new InvalidOperationException(Resources.Strings.Texts.WrongTypeOfContextText);
        }
        #region Представление

        /// <summary>
        /// Получает строковое представление обработчика.
        /// </summary>
        public override string ToString()
        {
            // Shows the variable part, a label and the path's display name. When no path is set,
            // the name adds empty text.
            return GetVariableLeftSideString() + " = " + Texts.ObjectParameterText + ": " + ReferencePathNameString;
        }

        #endregion


        #region Сериализация

        /// <summary>
        /// Builds the transfer object used by both writing paths. It reads through the getters, so
        /// pending data is applied first.
        /// </summary>
        private VariableReferencePathHandlerData CreateData()
        {
            return new VariableReferencePathHandlerData(Variable)
            {
                IsChild = IsChild,
                ReferencePathName = ReferencePathNameString,
                ReferencePathGuid = ReferencePathGuidString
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
            // Produces the same data as an XML string through the shared serializer.
            return XmlSerializerManager.Serialize(CreateData(), Connection, true, true);
        }

        /// <inheritdoc/>
        protected override bool ReadXmlCore(XmlReader reader)
        {
            // Newer XML is read directly by the data object. Older XML holds the data as
            // serialized text inside the element, which is deserialized as a whole. In both cases
            // the data is only staged in _data and is applied later by OnDeserialize.
            if (DataAdapterXmlHelper.IsNewSchema(reader))
            {
                _data = new VariableReferencePathHandlerData();
                _data.ReadXml(reader);
            }
            else
            {
                var xml = reader.ReadString();
                _data = XmlSerializerManager.Deserialize<VariableReferencePathHandlerData>(xml, Connection, true);
            }

            return true;
        }

        /// <inheritdoc/>
        protected override void OnDeserialize()
        {
            // Returns when nothing is staged, so a second call changes nothing.
            var data = _data;
            if (data == null)
                return;

            // Rebuilds the variable from its stored type and name. Writing the field directly
            // leaves IsChanged untouched.
            _variable = CreateVariable(data);
            IsChild = data.IsChild;
            _referencePathGuid = data.ReferencePathGuid;
            _referencePathName = data.ReferencePathName;

            // Cleared so that the next Path read parses the newly loaded Guid string.
            _path = null;

            // Clearing the staged data marks it as consumed.
            _data = null;
        }

        #endregion

        private string? _referencePathName;
        private string? _referencePathGuid;
        private ReferencePath? _path;
        private ReferencePath? _cachePath;

        /// <summary>
        /// True only while a constructor assigns Path; a copy takes the source's value.
        /// </summary>
        private readonly bool _isInitializing;

        /// <summary>
        /// Data read from XML that OnDeserialize has not yet applied.
        /// </summary>
        private VariableReferencePathHandlerData? _data;
    }
}
