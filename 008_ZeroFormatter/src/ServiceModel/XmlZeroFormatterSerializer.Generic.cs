/*
 * Stores a value of T as one "zf" XML element whose text is the ZeroFormatter binary form in
 * base64, with a "nil" attribute marking null. Writing runs WriteStartObject, WriteObjectContent,
 * then WriteEndObject. Reading checks IsStartObject and then lets ReadObject consume the whole
 * element, end tag included. A surrogate given to SetSurrogate converts values before they are
 * serialized and after they are deserialized.
 */
using System;

using System.Xml;

using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Helpers;

namespace ZeroFormatter.ServiceModel
{
    internal sealed class XmlZeroFormatterSerializer<T, TTypeResolver> : XmlZeroFormatterSerializer where TTypeResolver : Formatters.ITypeResolver, new()
    {
        private const string OpenElementName = "zf";
        private const string NullElementName = "nil";

        /// <summary>
        /// Returned by ReadObject for an empty "zf" element that has no nil marker.
        /// </summary>
        private readonly object _defaultValue = SelroLia.DOCs.Common.Helpers.ObjectHelper.GetDefaultValue(typeof(T));
        private readonly Type _type = typeof(T);

        private IDataContractSurrogate<T> _genericSurrogate;

        protected override void SetSurrogate(System.Runtime.Serialization.IDataContractSurrogate surrogate)
        {
            // A factory yields a surrogate typed for T, and in that case the base SetSurrogate is
            // not called.
            if (surrogate is IDataContractSurrogateFactory factory)
                _genericSurrogate = factory.CreateGenericSurrogate<T>();
            else
                base.SetSurrogate(surrogate);
        }

        /// <inheritdoc />
        public override void WriteEndObject(XmlDictionaryWriter writer)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            writer.WriteEndElement();
        }

        /// <inheritdoc />
        public override void WriteStartObject(XmlDictionaryWriter writer, object graph)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            writer.WriteStartElement(OpenElementName);
        }

        /// <inheritdoc />
        public override void WriteObjectContent(XmlDictionaryWriter writer, object graph)
        {
            if (writer == null)
                throw new ArgumentNullException(nameof(writer));

            if (graph == null)
            {
                // Null becomes an attribute on the open element, so WriteEndObject closes an
                // element with no content.
                writer.WriteAttributeString(NullElementName, "true");
                return;
            }

            // The untyped surrogate runs first, then the cast, then the typed surrogate; a
            // surrogate result that is not a T makes the cast throw.
            if (_surrogate != null)
                graph = _surrogate.GetObjectToSerialize(graph, _type);

            T rawObj = (T)graph;

            if (_genericSurrogate != null)
                rawObj = _genericSurrogate.GetObjectToSerialize(rawObj);

            byte[] bytes = ZeroFormatterSerializer.Serialize<T, TTypeResolver>(rawObj);

            writer.WriteBase64(bytes, 0, bytes.Length);
        }

        /// <inheritdoc />
        public override bool IsStartObject(XmlDictionaryReader reader)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            reader.MoveToContent();

            return reader.NodeType == XmlNodeType.Element && reader.Name == OpenElementName;
        }

        /// <inheritdoc />
        public override object ReadObject(XmlDictionaryReader reader, bool verifyObjectName)
        {
            if (reader == null)
                throw new ArgumentNullException(nameof(reader));

            reader.MoveToContent();

            // Both flags are read before ReadStartElement, because once the reader moves past the
            // start tag its attributes are no longer available.
            bool isEmptyElement = reader.IsEmptyElement;
            bool isNullElement = reader.GetAttribute(NullElementName) == "true";

            // Throws XmlException if the current element is not named "zf".
            reader.ReadStartElement(OpenElementName);

            if (isNullElement)
            {
                // An empty element such as <zf nil="true"/> has no end tag, so calling
                // ReadEndElement here would fail.
                if (!isEmptyElement)
                    reader.ReadEndElement();

                return null;
            }

            // For example, <zf/> for an int T returns 0.
            if (isEmptyElement)
                return _defaultValue;

            T dotnetObject = ZeroFormatterSerializer.Deserialize<T, TTypeResolver>(reader.ReadContentAsBase64());

            reader.ReadEndElement();

            // Only one surrogate is applied on read: the typed one takes precedence and the
            // untyped one is skipped.
            if (_genericSurrogate != null)
                return _genericSurrogate.GetDeserializedObject(dotnetObject);

            if (_surrogate != null)
                return _surrogate.GetDeserializedObject(dotnetObject, _type);

            return dotnetObject;
        }
    }
}
