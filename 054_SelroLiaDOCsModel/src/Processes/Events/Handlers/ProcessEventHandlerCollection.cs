using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Configuration;
using SelroLia.DOCs.Model.Processes.Objects;
using SelroLia.DOCs.Model.References;

namespace SelroLia.DOCs.Model.Processes.Events.Handlers
{
    /// <summary>
    /// Представляет коллекцию из набора обработчиков процессного события.
    /// </summary>
    public sealed class ProcessEventHandlerCollection : ICollection<ProcessEventHandler>, IXmlSerializable
    {
        #region Вложенные типы

        #region Константы

        /// <summary>
        /// Element and attribute names of the stored XML. Renaming any of them stops existing data
        /// from being read.
        /// </summary>
        private const String _eventString = "Event";
        private const String _handlersString = "Handlers";
        private const String _handlerString = "Handler";
        private const String _typeString = "Type";
        private const String _guidString = "Guid";

        #endregion

        #endregion

        #region Внутренние поля класса

        /// <summary>
        /// Created on first use through Handlers. Count and IndexOf read the field directly, so
        /// they never allocate the list.
        /// </summary>
        private List<ProcessEventHandler> _handlers;
        /// <summary>
        /// Flags changes to the collection itself (add, insert, remove, clear). Changes inside
        /// handlers are picked up by the IsChanged getter.
        /// </summary>
        private Boolean _isChanged;

        #endregion

        #region Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр <see cref="ProcessEventHandlerCollection"/>.
        /// </summary>
        /// <param name="connection">Соединение с сервером, с которым ассоциированы обработчики процессного события.</param>
        /// <param name="processEvent">Процессное событие, к которому привязываются обработчики.</param>
        /// <param name="referenceObject">Объект, для которого настроены обработчики процессного события.</param>
        /// <exception cref="ArgumentNullException">
        /// Выбрасывается, когда <paramref name="connection"/> или 
        /// <paramref name="processEvent"/> или <paramref name="referenceObject"/> не указаны.
        /// </exception>
        public ProcessEventHandlerCollection(ServerConnection connection, ProcessEvent processEvent, ReferenceObject referenceObject)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
            Event = processEvent ?? throw new ArgumentNullException(nameof(processEvent));
            ReferenceObject = referenceObject ?? throw new ArgumentNullException(nameof(referenceObject));
        }

        /// <summary>
        /// Конструктор копирования.
        /// </summary>
        internal ProcessEventHandlerCollection(ProcessEventHandlerCollection source)
        {
            if (source == null)
                throw new ArgumentNullException(nameof(source));

            Connection = source.Connection;
            Event = source.Event;
            ReferenceObject = source.ReferenceObject;

            // A handler whose Copy throws is left out, so the copy may hold fewer handlers than
            // the source.
            foreach (var handler in source)
            {
                try
                {
                    // Added straight to the list, bypassing Add's event check and change flag. The
                    // copy starts out unchanged.
                    Handlers.Add(handler.Copy());
                }
                catch
                {
                }
            }

            _isChanged = false;
        }

        #endregion

        #region Свойства класса

        /// <summary>
        /// Возвращает соединение с сервером, с которым ассоциированы обработчики процессного события.
        /// </summary>
        [XmlIgnore]
        public ServerConnection Connection { get; }

        /// <summary>
        /// Возвращает объект, для которого настроены обработчики процессного события.
        /// </summary>
        [XmlIgnore]
        public ReferenceObject ReferenceObject { get; }

        ///  <summary>
        /// Возвращает признак того, что коллекция была изменена.
        ///  </summary>
        /// <value>
        /// <b>true</b>, если коллекция была изменена; в противном случае - <b>false</b>.
        ///  </value>
        public Boolean IsChanged
        {
            get
            {
                // True when either the collection itself changed or any handler reports a change.
                return _isChanged || Handlers.Any(o => o.IsChanged);
            }
            private set
            {
                // Once set, the flag stays true here. Only SetChanged(false) clears it.
                if (_isChanged)
                    return;

                _isChanged = value;
            }
        }

        /// <summary>
        ///  Получает количество элементов, содержащихся в <see cref="ProcessEventHandlerCollection"/>.
        /// </summary>
        public Int32 Count
        {
            get { return _handlers?.Count ?? 0; }
        }

        /// <summary>
        /// Устанавливает или возвращает значение, указывающее, доступна ли коллекция только для чтения.
        /// </summary>
        public Boolean IsReadOnly
        {
            get
            {
                // Taken from List<T>, which reports false.
                return ((ICollection<ProcessEventHandler>)Handlers).IsReadOnly;
            }
        }

        /// <summary>
        /// Возвращает процессное событие, к которому привязаны обработчики.
        /// </summary>
        public ProcessEvent Event { get; }

        private List<ProcessEventHandler> Handlers => _handlers ?? (_handlers = new List<ProcessEventHandler>());

        internal Boolean ExistData
        {
            get
            {
                // True only when at least one non-null handler is present.
                return Count > 0 && this.Any(h => h != null);
            }
        }

        #endregion

        #region Методы класса

        /// <summary>
        /// Добавляет обработчик процессного события в коллекцию.
        /// </summary>
        /// <param name="handler">Обработчик процессного события.</param>
        /// <exception cref="InvalidOperationException">Выбрасывается когда <paramref name="handler"/> не от текущего процессного события.</exception>
        /// <exception cref="ArgumentNullException">Выбрасывается когда не указано <paramref name="handler"/>.</exception>
        public void Add(ProcessEventHandler handler)
        {
            Add(handler, true);
        }

        /// <summary>
        /// XML loading passes false, so handlers read from storage do not mark the collection as
        /// changed.
        /// </summary>
        private void Add(ProcessEventHandler handler, Boolean setIsChanged)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            // Reference identity is required: the handler must be bound to this exact ProcessEvent
            // instance, not merely an equal one.
            if (!ReferenceEquals(handler.Event, Event))
                throw new InvalidOperationException("handler.Event != Event");

            Handlers.Add(handler);

            if (setIsChanged)
            {
                IsChanged = true;
            }
        }

        /// <summary>
        /// Вставляет элемент в <see cref="ProcessEventHandlerCollection"/> по указанному индексу.
        /// </summary>
        /// <param name="index">Элемент <see cref="ProcessEventHandlerCollection"/> перед которым следует вставить данный элемент.</param>
        /// <param name="handler">Обработчик процессного события.</param>
        /// <exception cref="InvalidOperationException">Выбрасывается когда <paramref name="handler"/> не от текущего процессного события.</exception>
        /// <exception cref="ArgumentNullException">Выбрасывается когда не указано <paramref name="handler"/>.</exception>
        public void Insert(Int32 index, ProcessEventHandler handler)
        {
            if (handler == null)
                throw new ArgumentNullException(nameof(handler));

            if (!ReferenceEquals(handler.Event, Event))
                throw new InvalidOperationException("handler.Event != Event");

            // List<T>.Insert throws ArgumentOutOfRangeException for an index below 0 or above
            // Count.
            Handlers.Insert(index, handler);
            IsChanged = true;
        }

        /// <summary>
        /// Очищает коллекцию обработчиков.
        /// </summary>
        public void Clear()
        {
            Handlers.Clear();
            // Flags a change even when the collection was already empty.
            IsChanged = true;
        }

        /// <summary>
        /// Проверяет, содержит ли коллекция указанный обработчик.
        /// </summary>
        /// <param name="handler">Обработчик процессного события.</param>
        /// <returns>Возвращает значение <b>true</b>, если указанный обработчик найден в <see cref="ProcessEventHandlerCollection"/>, в противном случае — <b>false</b>.</returns>
        public Boolean Contains(ProcessEventHandler handler)
        {
            return handler != null && Handlers.Contains(handler);
        }

        /// <summary>
        ///  Копирует элементы коллекции в одномерный массив <see cref="ProcessEventHandlerCollection"/>-совместимый начиная с указанного индекса массива.
        /// </summary>
        /// <param name="array">Одномерный массив <see cref="ProcessEventHandlerCollection"/> -совместимый, являющийся целевым для элементов, скопированных из коллекции.
        /// Массив <see cref="ProcessEventHandlerCollection"/>-совместимый должен иметь индексацию, начинающуюся с нуля.</param>
        /// <param name="arrayIndex">Отсчитываемый от нуля индекс в массиве <paramref name="array"/>, указывающий, куда следует копировать коллекцию.</param>
        public void CopyTo(ProcessEventHandler[] array, Int32 arrayIndex)
        {
            Handlers.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Удаляет указанный обработчик из коллекции.
        /// </summary>
        /// <param name="handler">Обработчик процессного события.</param>
        /// <returns>Возвращает значение <b>true</b>, если элемент <paramref name="handler"/> удален из коллекции, в противном случае — значение <b>false</b>.</returns>
        public Boolean Remove(ProcessEventHandler handler)
        {
            // Uses List<T>.Remove, which removes only the first matching item. A change is flagged
            // only when something was actually removed.
            Boolean removed = Handlers.Remove(handler);

            if (removed)
            {
                IsChanged = true;
            }

            return removed;
        }

        /// <summary>
        /// Удаляет элемент <see cref="ProcessEventHandlerCollection"/> с указанным индексом.
        /// </summary>
        /// <param name="index">Отсчитываемый от нуля индекс удаляемого элемента.</param>
        public void RemoveAt(Int32 index)
        {
            // List<T>.RemoveAt throws ArgumentOutOfRangeException for an index outside 0..Count-1.
            Handlers.RemoveAt(index);
            IsChanged = true;
        }

        /// <summary>
        /// Возвращает перечислитель, выполняющий итерации по списку.
        /// </summary>
        public IEnumerator<ProcessEventHandler> GetEnumerator()
        {
            // Enumerates the live list. Adding or removing handlers during enumeration makes
            // List<T> throw InvalidOperationException.
            return Handlers.GetEnumerator();
        }

        /// <summary>
        /// Passing true raises only the collection flag. Passing false clears the collection flag
        /// and resets every handler as well.
        /// </summary>
        internal void SetChanged(Boolean value)
        {
            if (value)
            {
                IsChanged = true;
            }
            else
            {
                _isChanged = false;

                foreach (var handler in this)
                {
                    handler.SetChanged(value);
                }
            }
        }

        public Int32 IndexOf(ProcessEventHandler handler)
        {
            // Returns -1 when the list has not been created yet, without creating it.
            return _handlers?.IndexOf(handler) ?? -1;
        }

        public override String ToString()
        {
            return String.Format("{0} - {1}", Event, ReferenceObject);
        }

        void ICollection<ProcessEventHandler>.Add(ProcessEventHandler item)
        {
            Add(item);
        }

        void ICollection<ProcessEventHandler>.Clear()
        {
            Clear();
        }

        Boolean ICollection<ProcessEventHandler>.Contains(ProcessEventHandler item)
        {
            return Contains(item);
        }

        void ICollection<ProcessEventHandler>.CopyTo(ProcessEventHandler[] array, Int32 arrayIndex)
        {
            CopyTo(array, arrayIndex);
        }

        bool ICollection<ProcessEventHandler>.IsReadOnly => IsReadOnly;

        Boolean ICollection<ProcessEventHandler>.Remove(ProcessEventHandler item)
        {
            return Remove(item);
        }

        IEnumerator<ProcessEventHandler> IEnumerable<ProcessEventHandler>.GetEnumerator()
        {
            return GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Реализация IXmlSerializable

        System.Xml.Schema.XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // The reader must be positioned on an Event element. For an empty element or any other
            // element nothing is read and the reader is not moved.
            if (reader.IsEmptyElement || reader.Name != _eventString)
                return;

            // In the new schema, handler elements sit directly under Event, each named after its
            // handler type.
            if (DataAdapterXmlHelper.IsNewSchema(reader))
            {
                reader.Read();

                do
                {
                    String typeName = reader.Name;

                    // A type name that XmlSerializerManager cannot resolve produces no handler and
                    // is skipped.
                    if (XmlSerializerManager.GetType(typeName) is Type type)
                    {
                        ProcessEventHandler handler = ProcessEventHandler.Create(type, Connection, Event);
                        DataAdapterXmlHelper.ReadSubtree(reader, handler);
                        // The subtree leaves the reader on the handler's end element, or on an empty one.
                        reader.Read();
                        Add(handler, false);
                    }
                    else
                    {
                        reader.ReadOuterXml();
                    }
                }
                while (ProcessEventHandler.TypeNames.Contains(reader.Name));
            }
            else
            {
                // In the old schema, handlers are Handler elements inside a Handlers wrapper, and
                // each carries its type name in the Type attribute.
                if (!reader.ReadToFollowing(_handlersString))
                    return;

                if (reader.ReadToFollowing(_handlerString))
                {
                    do
                    {
                        // The lookup is case-insensitive and returns null instead of throwing for
                        // an unknown type. Such handlers are skipped.
                        Type type = Type.GetType(reader.GetAttribute(_typeString), false, true);

                        if (type != null)
                        {
                            ProcessEventHandler handler = ProcessEventHandler.Create(type, Connection, Event);
                            DataAdapterXmlHelper.ReadSubtree(reader, handler);
                            Add(handler, false);
                        }
                    }
                    while (reader.ReadToNextSibling(_handlerString));
                }
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // Null entries are not written. With no handlers left, no Event element is written at
            // all.
            var handlers = Handlers.Where(h => h != null).ToArray();

            if (handlers.Length == 0)
                return;

            writer.WriteStartElement(_eventString);
            {
                // The event GUID identifies which event the handlers belong to.
                writer.WriteAttribute(_guidString, Event.Guid);

                if (DataAdapterXmlHelper.IsNewSchema(writer))
                {
                    foreach (var handler in handlers)
                    {
                        // A handler that throws while writing is skipped, and the remaining
                        // handlers are still written.
                        try
                        {
                            handler.WriteXml(writer);
                        }
                        catch
                        {
                        }
                    }
                }
                else
                {
                    writer.WriteStartElement(_handlersString);
                    {
                        foreach (var handler in handlers)
                        {
                            try
                            {
                                handler.WriteXml(writer);
                            }
                            catch
                            {
                            }
                        }
                    }
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        #endregion
    }
}
