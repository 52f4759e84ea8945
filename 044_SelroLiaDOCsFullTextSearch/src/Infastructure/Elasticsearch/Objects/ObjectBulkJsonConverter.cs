/*
 * Turns one ObjectData into the two newline-terminated JSON lines that an Elasticsearch bulk
 * request expects for it: an action line carrying the document _id, then a source line. The
 * operation type fixed at construction picks the shape. An index action is followed by the plain
 * document, and an update action by the document wrapped in "doc". WriteJson dispatches on that
 * type, and both paths share the attribute and document writers. The document holds "id",
 * "version" and one property per indexing parameter, and the converter only writes.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Extensions;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Objects
{
    internal class ObjectBulkJsonConverter : JsonConverter
    {
        /// <summary>
        /// Fixed for the converter's lifetime, so one instance serializes every object of a bulk
        /// request the same way; a value other than Index or Update makes WriteJson throw.
        /// </summary>
        private readonly BulkOperationType _operationType;

        public ObjectBulkJsonConverter(BulkOperationType operationType)
        {
            _operationType = operationType;
        }

        /// <summary>
        /// Matches only the exact ObjectData type; Equals rejects derived types, so the serializer
        /// does not route subclasses here.
        /// </summary>
        public override bool CanConvert(Type typeToConvert)
        {
            return typeToConvert.Equals(typeof(ObjectData));
        }

        public override bool CanRead => false;

        /// <summary>
        /// Because CanRead is false, Json.NET does not call this during deserialization; it only
        /// satisfies the abstract base and throws if called directly.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// https://www.elastic.co/guide/en/elasticsearch/reference/7.9/getting-started-update-documents.html
        /// https://www.elastic.co/guide/en/elasticsearch/reference/7.9/docs-bulk.html
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The cast relies on CanConvert having admitted only ObjectData.
            var objectData = (ObjectData)value;

            switch (_operationType)
            {
                case BulkOperationType.Index:
                    WriteIndexOperation(writer, objectData, serializer);
                    break;
                case BulkOperationType.Update:
                    WriteUpdateOperation(writer, objectData, serializer);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(_operationType));
            }
        }

        /// <summary>
        /// Each line ends with WriteNewLine, so the output for one object is two complete NDJSON
        /// lines, including the trailing newline the bulk format needs after the last line; this
        /// holds only if the writer does not indent.
        /// </summary>
        private void WriteIndexOperation(JsonWriter writer, ObjectData objectData, JsonSerializer serializer)
        {
            WriteIndexOperationAction(writer, objectData, serializer);
            writer.WriteNewLine();
            WriteObjectData(writer, objectData, serializer);
            writer.WriteNewLine();
        }

        /// <summary>
        /// Yields an action line of the form {"index":{"_id":&lt;id&gt;}}.
        /// </summary>
        private void WriteIndexOperationAction(JsonWriter writer, ObjectData objectData, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("index");
            WriteOperationAttributes(writer, objectData, serializer);
            writer.WriteEndObject();
        }

        /// <summary>
        /// The second line wraps the same document in "doc", so Elasticsearch merges these fields
        /// into the stored document instead of replacing the whole source.
        /// </summary>
        private void WriteUpdateOperation(JsonWriter writer, ObjectData objectData, JsonSerializer serializer)
        {
            WriteUpdateOperationAction(writer, objectData, serializer);
            writer.WriteNewLine();
            WriteUpdateDoc(writer, objectData, serializer);
            writer.WriteNewLine();
        }

        private void WriteUpdateOperationAction(JsonWriter writer, ObjectData objectData, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("update");
            WriteOperationAttributes(writer, objectData, serializer);
            writer.WriteEndObject();
        }

        private static void WriteOperationAttributes(JsonWriter writer, ObjectData objectData, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            WriteDocumentId(writer, objectData, serializer);
            writer.WriteEndObject();
        }

        /// <summary>
        /// The _id comes from a DocumentId built from the whole object and converted to string;
        /// index and update actions both derive it this way, so they address the same document for
        /// a given object.
        /// </summary>
        private static void WriteDocumentId(JsonWriter writer, ObjectData objectData, JsonSerializer serializer)
        {
            writer.WritePropertyName("_id");
            var documentId = new DocumentId(objectData);
            serializer.Serialize(writer, (string)documentId);
        }

        private void WriteUpdateDoc(JsonWriter writer, ObjectData @object, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("doc");
            WriteObjectData(writer, @object, serializer);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Field order is id, version, then parameters; the search handlers read back only "id" and
        /// "version" from the stored source.
        /// </summary>
        private static void WriteObjectData(JsonWriter writer, ObjectData @object, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            WriteObjectId(writer, @object.Id, serializer);
            WriteObjectVersion(writer, @object.Version, serializer);
            WriteObjectParameters(writer, @object.IndexingParameters, serializer);
            writer.WriteEndObject();
        }

        private static void WriteObjectVersion(JsonWriter writer, int version, JsonSerializer serializer)
        {
            writer.WritePropertyName("version");
            serializer.Serialize(writer, version);
        }

        private static void WriteObjectId(JsonWriter writer, ObjectId id, JsonSerializer serializer)
        {
            writer.WritePropertyName("id");
            serializer.Serialize(writer, id.Value);
        }

        /// <summary>
        /// Each parameter becomes a property named by a FieldName built from its id, and its JSON
        /// value is written by the SerializeParameterValue extension; an empty collection leaves
        /// just id and version.
        /// </summary>
        private static void WriteObjectParameters(JsonWriter writer, IReadOnlyCollection<ObjectParameter> parameters, JsonSerializer serializer)
        {
            foreach (var parameter in parameters)
            {
                writer.WritePropertyName(new FieldName(parameter.Id));
                serializer.SerializeParameterValue(writer, parameter);
            }
        }
    }
}
