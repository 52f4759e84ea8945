/*
 * Write-only Json.NET converter that renders a FileBulkOperation as the newline-delimited action
 * lines of an Elasticsearch bulk request body. WriteJson walks the versions and WriteOperation
 * dispatches on the operation type. The delete writers then nest {"delete":{"_id":...}} for each
 * version.
 */
using Newtonsoft.Json;
using System;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Files;
using SelroLia.DOCs.FullTextSearch.Extensions;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files
{
    public class FileBulkOperationJsonConverter : JsonConverter
    {
        public override Boolean CanConvert(Type typeToConvert) => typeToConvert.Equals(typeof(FileBulkOperation));

        /// <summary>
        /// With CanRead false, Json.NET does not route deserialization through this converter, so
        /// ReadJson is only a placeholder.
        /// </summary>
        public override Boolean CanRead => false;

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            var bulkOperation = (FileBulkOperation)value;

            // Each version yields one action line followed by a newline, including the last one,
            // because the bulk API expects the body to end with a newline. An empty sequence
            // yields an empty body.
            foreach (var fileVersion in bulkOperation.FileVersions)
            {
                WriteOperation(writer, bulkOperation, fileVersion, serializer);
                writer.WriteNewLine();
            }
        }

        private void WriteOperation(JsonWriter writer, FileBulkOperation operation, FileVersion fileVersion, JsonSerializer serializer)
        {
            // Only Delete is handled. Any other type throws ArgumentOutOfRangeException at the
            // first version, and an empty version list never reaches this check.
            if (operation.OperationType == BulkOperationType.Delete)
            {
                WriteDeleteOperation(writer, fileVersion, serializer);
            }
            else
            {
                throw new ArgumentOutOfRangeException(nameof(FileBulkOperation.OperationType));
            }
        }

        private void WriteDeleteOperation(JsonWriter writer, FileVersion fileVersion, JsonSerializer serializer)
        {
            WriteDeleteOperationAction(writer, fileVersion, serializer);
        }

        private void WriteDeleteOperationAction(JsonWriter writer, FileVersion fileVersion, JsonSerializer serializer)
        {
            writer.WriteStartObject();

            writer.WritePropertyName("delete");
            WriteOperationAttributes(writer, fileVersion, serializer);

            writer.WriteEndObject();
        }

        private static void WriteOperationAttributes(JsonWriter writer, FileVersion fileVersion, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            WriteDocumentId(writer, fileVersion, serializer);
            writer.WriteEndObject();
        }

        private static void WriteDocumentId(JsonWriter writer, FileVersion fileVersion, JsonSerializer serializer)
        {
            writer.WritePropertyName("_id");
            // The id is a DocumentId built from the version and converted to a string, so it is
            // written as a JSON string.
            String documentId = new DocumentId(fileVersion);
            serializer.Serialize(writer, documentId);
        }
    }
}
