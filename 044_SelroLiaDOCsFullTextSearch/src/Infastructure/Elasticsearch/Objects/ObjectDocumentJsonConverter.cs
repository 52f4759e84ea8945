/*
 * Write-only Json.NET converter that flattens an ObjectData into the document stored in a
 * parameter group's index. The document holds id, version, then one property per indexing
 * parameter.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;
using SelroLia.DOCs.FullTextSearch.Extensions;

namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Objects
{
    public class ObjectDocumentJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType.Equals(typeof(ObjectData));

        public override bool CanRead => false;

        public override Object ReadJson(JsonReader reader, Type objectType, Object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override void WriteJson(JsonWriter writer, Object value, JsonSerializer serializer)
        {
            // Null is written as JSON null instead of as an object.
            if (value == null)
            {
                serializer.Serialize(writer, null);
                return;
            }

            var objectData = (ObjectData)value;

            // Property order is id, version, then the parameters, e.g.
            // {"id":7,"version":3,<field>:<value>,...} for an object with id 7 and version 3.
            writer.WriteStartObject();

            WriteId(writer, objectData.Id.Value, serializer);
            WriteVersion(writer, objectData.Version, serializer);
            WriteParameters(writer, objectData.IndexingParameters, serializer);

            writer.WriteEndObject();
        }

        private static void WriteVersion(JsonWriter writer, Int32 version, JsonSerializer serializer)
        {
            writer.WritePropertyName("version");
            serializer.Serialize(writer, version);
        }

        private static void WriteId(JsonWriter writer, Int32 id, JsonSerializer serializer)
        {
            writer.WritePropertyName("id");
            serializer.Serialize(writer, id);
        }

        private static void WriteParameters(JsonWriter writer, IEnumerable<ObjectParameter> parameters, JsonSerializer serializer)
        {
            // Each property name is FieldName of the parameter id, matching the field
            // ObjectIndexService maps for that id; a name not mapped there is rejected under
            // strict mapping. The writer does not check for repeated names, and
            // SerializeParameterValue decides how each value is written.
            foreach (var parameter in parameters)
            {
                writer.WritePropertyName(new FieldName(parameter.Id));
                serializer.SerializeParameterValue(writer, parameter);
            }
        }
    }
}
