/*
 * Write-only Json.NET converter that turns a FileData into a flat document. The document has id,
 * version and a data property whose name the caller chooses at construction.
 */
using Newtonsoft.Json;
using System;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files
{
    internal class FileDocumentJsonConverter : JsonConverter
    {
        private String _dataField;

        /// <summary>
        /// A null field name is rejected here, so WriteData never writes a null property name.
        /// </summary>
        public FileDocumentJsonConverter(String dataField) => _dataField = dataField ?? throw new ArgumentNullException(nameof(dataField));

        public override Boolean CanConvert(Type objectType) => objectType.Equals(typeof(FileData));

        public override Boolean CanRead => false;

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // A null value is written as JSON null rather than as an object.
            if (value == null)
            {
                serializer.Serialize(writer, null);
                return;
            }

            var fileData = (FileData)value;

            // Example: with dataField "text" and a FileData whose id Value is 5, version 2 and
            // data "abc", the output is {"id":5,"version":2,"text":"abc"}.
            writer.WriteStartObject();

            WriteId(writer, fileData.FileId.Value, serializer);
            WriteVersion(writer, fileData.FileVersion, serializer);
            WriteData(writer, fileData, serializer);

            writer.WriteEndObject();
        }

        private static void WriteId(JsonWriter writer, Int32 id, JsonSerializer serializer)
        {
            writer.WritePropertyName("id");
            serializer.Serialize(writer, id);
        }

        private static void WriteVersion(JsonWriter writer, Int32 version, JsonSerializer serializer)
        {
            writer.WritePropertyName("version");
            serializer.Serialize(writer, version);
        }

        private void WriteData(JsonWriter writer, FileData fileData, JsonSerializer serializer)
        {
            writer.WritePropertyName(_dataField);
            serializer.Serialize(writer, fileData.Data);
        }
    }
}
