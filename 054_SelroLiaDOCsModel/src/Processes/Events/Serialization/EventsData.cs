/*
 * Stores the event-handler data of objects linked to a procedure and provides custom XML
 * serialization for it. ReadXml only parses each Object entry into a SerializationData record
 * (GUIDs, optional path and the raw inner XML) and keeps the reader settings. Handler collections
 * are built lazily, the first time Data is read: GetData resolves each record to a ReferenceObject
 * through Procedure and the record's path, then replays the stored XML into an
 * ObjectProcessEventHandlerCollection. WriteXml writes the current collections back under
 * EventsData and ObjectHandlers elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Processes.Events.Handlers;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.References.Procedures;

namespace SelroLia.DOCs.Model.Processes.Events.Serialization
{
    /// <summary>
    /// Описывает данные обработчиков событий для объекта, которые необходимо сериализовать.
    /// </summary>
    [Serializable]
    public sealed class EventsData : IXmlSerializable
    {
        /// <summary>
        /// Конструктор сериализации.
        /// </summary>
        public EventsData()
        {
        }

        /// <summary>
        /// Инициализирует экземпляр типа <see cref="EventsData"/>.
        /// </summary>
        /// <param name="procedure">Процедура, для которой хранятся данные.</param>
        public EventsData(ProcedureReferenceObject procedure)
        {
            Procedure = procedure ?? throw new ArgumentNullException(nameof(procedure));
        }

        /// <summary>
        /// Процедура, для которой хранятся данные.
        /// </summary>
        [XmlIgnore]
        public ProcedureReferenceObject Procedure
        {
            get;
            private set;
        }

        /// <summary>
        /// Данные обработчиков событий.
        /// </summary>
        [XmlIgnore]
        internal ObjectProcessEventHandlerCollection[] Data
        {
            // The first read runs GetData and caches its array, so parsed records are turned into
            // collections only once unless Data is later set to null.
            get => _objectHandlersCollection ?? (_objectHandlersCollection = GetData());
            set => _objectHandlersCollection = value;
        }

        private ObjectProcessEventHandlerCollection[] _objectHandlersCollection;
        /// <summary>
        /// Filled by ReadXml and cleared by GetData once the collections have been built.
        /// </summary>
        private List<SerializationData> _serializationDataCollection;
        private XmlReaderSettings _readerSettings;

        private ObjectProcessEventHandlerCollection[] GetData()
        {
            // Null when nothing was read or the records were already consumed; Data then comes out
            // as an empty array.
            if (_serializationDataCollection is var scollection && scollection is object)
            {
                {
                    var referenceXObjects = new Dictionary<Guid, HashSet<Guid>>();

                    foreach (SerializationData item in scollection)
                    {
                        try
                        {
                            if (referenceXObjects.TryGetValue(item.Reference, out HashSet<Guid> context))
                            {
                                context.Add(item.MasterObject);
                            }
                            else
                            {
                                referenceXObjects[item.Reference] = new HashSet<Guid>(new[] { item.MasterObject });
                            }
                        }
                        catch
                        {
                        }
                    }
                }

                Guid procedureGuid = Procedure.Guid;
                var referenceObjects = new Dictionary<string, Dictionary<Guid, ReferenceObject>>();

                // Only records whose MasterObject matches the procedure's GUID are resolved; all
                // others keep a null ReferenceObject and are dropped below.
                foreach (SerializationData item in scollection.Where(o => o.MasterObject == procedureGuid))
                {
                    // A record without a path refers to the procedure itself.
                    if (item.Path is null)
                    {
                        item.ReferenceObject = Procedure;
                        continue;
                    }

                    // Objects are looked up once per distinct path and cached, so two records with
                    // the same path share one GetObjectValue call.
                    if (!referenceObjects.TryGetValue(item.Path, out Dictionary<Guid, ReferenceObject> context))
                    {
                        ObjectValue objectValue = Procedure.GetObjectValue(item.Path, false);

                        // A single object gives a one-entry map, a collection gives a map keyed by
                        // object GUID, and anything else gives an empty map, so the lookup below
                        // fails.
                        if (objectValue.IsObject)
                        {
                            ReferenceObject referenceObject = ((ReferenceObjectValue)objectValue).Object;

                            context = new Dictionary<Guid, ReferenceObject> { { referenceObject.Guid, referenceObject } };
                        }
                        else if (objectValue.IsCollection)
                        {
                            var collection = (ListObjectValueCollection)objectValue;

                            context = new Dictionary<Guid, ReferenceObject>(collection.Count);

                            foreach (ReferenceObjectValue personnelObjectValue in collection.OfType<ReferenceObjectValue>())
                            {
                                // If the collection holds the same object twice, the later entry
                                // replaces the earlier one.
                                context[personnelObjectValue.Object.Guid] = personnelObjectValue.Object;
                            }
                        }
                        else
                        {
                            context = new Dictionary<Guid, ReferenceObject>();
                        }

                        referenceObjects.Add(item.Path, context);
                    }

                    // If the record's object GUID is not among the objects found at its path, the
                    // record stays unresolved.
                    if (context.TryGetValue(item.Object, out ReferenceObject referenceObjectValue))
                    {
                        item.ReferenceObject = referenceObjectValue;
                    }
                }

                // Drops every record that could not be matched to an object, so no handler
                // collection is built for it.
                scollection = scollection.Where(o => o.ReferenceObject is object).ToList();
                var data = new List<ObjectProcessEventHandlerCollection>();

                foreach (SerializationData item in scollection)
                {
                    ObjectProcessEventHandlerCollection objectHandlers;

                    try
                    {
                        objectHandlers = new ObjectProcessEventHandlerCollection(item.ReferenceObject);

                        // Each record's XML is parsed on its own with the settings saved by
                        // ReadXml.
                        using (XmlReader reader = XmlReader.Create(new StringReader(item.Xml), _readerSettings))
                        {
                            if (reader is null || !reader.Read() || reader.IsEmptyElement)
                            {
                                // The collection is skipped, but the using block still disposes
                                // the reader.
                                continue;
                            }

                            try
                            {
                                ((IXmlSerializable)objectHandlers).ReadXml(reader);
                            }
                            finally
                            {
                                reader.Close();
                            }
                        }
                    }
                    catch
                    {
                        // Any failure while building or reading one record skips only that record
                        // and lets the rest load.
                        continue;
                    }

                    data.Add(objectHandlers);
                }

                // Releases the parsed records and settings; the built array is now the only copy
                // of the data.
                _serializationDataCollection = null;
                _readerSettings = null;

                return data.ToArray();
            }

            return Array.Empty<ObjectProcessEventHandlerCollection>();
        }

        /// <summary>
        /// Создает копию данных обработчиков событий объектов.
        /// </summary>
        /// <returns>Копия данных обработчиков событий объектов.</returns>
        public EventsData Clone()
        {
            // Reading Data here builds the collections if needed; each one is copied through its
            // own Clone, while Procedure is shared.
            return new EventsData(Procedure)
            {
                _objectHandlersCollection = Data.Select(c => c.Clone()).ToArray()
            };
        }

        /// <summary>
        /// Не поддерживается.
        /// </summary>
        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // If no EventsData element follows, nothing is stored and Data stays empty.
            if (!reader.ReadToFollowing("EventsData"))
            {
                return;
            }

            var data = new List<SerializationData>();

            try
            {
                if (reader.IsEmptyElement)
                {
                    // An empty EventsData element is consumed and leaves no records.
                    reader.Read();
                    return;
                }

                try
                {
                    if (reader.ReadToFollowing("ObjectHandlers") && reader.ReadToFollowing("Object"))
                    {
                        do
                        {
                            // Entries without a valid Reference or MasterObject GUID are skipped
                            // by reading past their content; inside a do-while, continue still
                            // evaluates the loop condition, so later entries are read.
                            if (!Guid.TryParse(reader.GetAttribute("Reference"), out Guid reference) || !Guid.TryParse(reader.GetAttribute("MasterObject"), out Guid masterObject))
                            {
                                reader.ReadInnerXml();
                                continue;
                            }

                            // Path is optional; when it is absent it is null, which GetData treats
                            // as the procedure itself.
                            string path = reader.GetAttribute("Path");
                            Guid.TryParse(reader.GetAttribute("Object"), out Guid objectGuid);
                            // ReadInnerXml returns only the element's content and moves past its
                            // end tag, so the content is wrapped in a new Object root, without the
                            // original attributes, to form a standalone document for GetData.
                            string xml = "<Object>" + reader.ReadInnerXml() + "</Object>";

                            data.Add(new SerializationData(objectGuid, reference, path, masterObject, xml));
                        }
                        while (reader.Name == "Object" && reader.NodeType == XmlNodeType.Element);
                    }
                    else
                    {
                        return;
                    }
                }
                catch
                {
                    // On a parse error the method returns before storing anything, so entries
                    // already read are discarded.
                    return;
                }
                finally
                {
                    // These end-tag reads, together with the outer one, run even on the early
                    // returns and consume the end tags of ObjectHandlers, EventsData and the
                    // element around it, in that order.
                    reader.ReadEndElement();
                    reader.ReadEndElement();
                }
            }
            finally
            {
                reader.ReadEndElement();
            }

            _serializationDataCollection = data;
            // Kept so that GetData can parse each stored fragment with the same reader settings.
            _readerSettings = reader.Settings;
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // EventsData is always written, even when there is nothing inside it.
            writer.WriteStartElement("EventsData");

            try
            {
                // Reading Data here may first build the collections from previously read records.
                if (Data is null)
                {
                    return;
                }

                var handlers = Data.Where(o => o is object).ToArray();

                // ObjectHandlers is written only if at least one non-null collection reports that
                // it holds data.
                if (handlers.Length == 0 || handlers.All(o => o is null || !o.ExistData))
                {
                    return;
                }

                writer.WriteStartElement("ObjectHandlers");

                try
                {
                    foreach (ObjectProcessEventHandlerCollection item in handlers)
                    {
                        try
                        {
                            ((IXmlSerializable)item).WriteXml(writer);
                        }
                        catch
                        {
                        }
                    }
                }
                finally
                {
                    // These finally blocks close ObjectHandlers and EventsData on every path,
                    // including the early returns.
                    writer.WriteEndElement();
                }
            }
            finally
            {
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// One parsed Object entry from the XML; ReferenceObject is filled in by GetData and stays
        /// null when no object can be matched to the entry.
        /// </summary>
        private sealed class SerializationData
        {
            public SerializationData(Guid objectGuid, Guid reference, string path, Guid masterObject, string xml)
            {
                Object = objectGuid;
                Reference = reference;
                Path = path;
                MasterObject = masterObject;
                Xml = xml;
            }

            public Guid Object
            {
                get;
            }

            public Guid Reference
            {
                get;
            }

            public string Path
            {
                get;
            }

            public Guid MasterObject
            {
                get;
            }

            public ReferenceObject ReferenceObject
            {
                get;
                set;
            }

            public string Xml
            {
                get;
            }

            public override string ToString()
            {
                // Shows the record as its path and object GUID, for example "Items -> 3f2a…".
                return string.Format("{0} -> {1}", Path, Object);
            }
        }
    }
}
