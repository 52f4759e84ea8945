/*
 * Holds the parameter-value collections for a set of objects and stores them as a sequence of
 * ObjectParameterValueCollection child elements. ReadXml gives each collection the container's
 * Connection. Collections without data are dropped on read and skipped on write, and a collection
 * that fails to read is skipped too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Processes.Parameters;

namespace SelroLia.DOCs.Model.Processes.Parameters.Serialization
{
    [Serializable]
    public sealed class ParametersData : IXmlSerializable
    {
        private ObjectParameterValueCollection[] _objectParametersCollection;

        public ParametersData()
        {
        }

        public ParametersData(ServerConnection connection)
        {
            Connection = connection ?? throw new ArgumentNullException(nameof(connection));
        }

        [XmlIgnore]
        public ServerConnection Connection { get; private set; }

        /// <summary>
        /// Never returns null: an unset field yields an empty array.
        /// </summary>
        internal ObjectParameterValueCollection[] Data
        {
            get => _objectParametersCollection ??= Array.Empty<ObjectParameterValueCollection>();
            set => _objectParametersCollection = value;
        }

        /// <summary>
        /// Each collection is cloned with its own Clone. A container built without a connection has
        /// a null Connection, so the constructor used here throws ArgumentNullException.
        /// </summary>
        public ParametersData Clone()
        {
            return new ParametersData(Connection)
            {
                _objectParametersCollection = Data.Select(c => c.Clone()).ToArray()
            };
        }

        XmlSchema IXmlSerializable.GetSchema()
        {
            return null;
        }

        void IXmlSerializable.ReadXml(XmlReader reader)
        {
            // An empty element is consumed with ReadStartElement, and Data keeps its current
            // value.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }

            try
            {
                List<ObjectParameterValueCollection> dataList = new List<ObjectParameterValueCollection>();

                // With no child collection the method returns, but the finally block still
                // consumes the end tag.
                if (!reader.ReadToDescendant(nameof(ObjectParameterValueCollection)))
                    return;

                do
                {
                    if (!reader.IsEmptyElement)
                    {
                        // Each collection gets this container's Connection, which its own ReadXml
                        // uses to deserialize values.
                        ObjectParameterValueCollection collection = new ObjectParameterValueCollection(Connection);
                        try
                        {
                            (collection as IXmlSerializable).ReadXml(reader);
                        }
                        catch
                        {
                            continue;
                        }

                        // Only collections that end up holding values are kept.
                        if (collection.HaveData)
                        {
                            dataList.Add(collection);
                        }
                    }
                    else
                    {
                        reader.Skip();
                    }
                } while (reader.Name == "ObjectParameterValueCollection");

                // Data is replaced only after every child has been read.
                Data = dataList.ToArray();
            }
            finally
            {
                reader.ReadEndElement();
            }
        }

        void IXmlSerializable.WriteXml(XmlWriter writer)
        {
            // An empty container writes no children, which gives the empty element that ReadXml
            // handles.
            if (Data == null || Data.Length == 0)
                return;

            //Сохраняем значения параметров

            foreach (ObjectParameterValueCollection collection in Data)
            {
                if (!collection.HaveData)
                    continue;

                // The element name matches the name ReadXml looks for. The finally block closes
                // the element even when a collection fails to write.
                writer.WriteStartElement(nameof(ObjectParameterValueCollection));
                try
                {
                    (collection as IXmlSerializable).WriteXml(writer);
                }
                finally
                {
                    writer.WriteEndElement();
                }
            }
        }
    }
}
