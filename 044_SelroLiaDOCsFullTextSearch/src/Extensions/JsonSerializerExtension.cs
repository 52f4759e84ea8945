/*
 * Writes a parameter value to JSON. Formatted-text values are turned into Base64 of their UTF-8
 * bytes, so rich or markup content travels as one opaque string.
 */
using Newtonsoft.Json;
using System;
using System.Text;
using SelroLia.DOCs.FullTextSearch.Domain.Models.Objects;

namespace SelroLia.DOCs.FullTextSearch.Extensions
{
    public static class JsonSerializerExtension
    {
        public static void SerializeParameterValue(this JsonSerializer serializer, JsonWriter writer, ObjectParameter parameter)
        {
            serializer.Serialize(writer, GetValue(parameter));
        }

        private static object GetValue(ObjectParameter parameter)
        {
            if (parameter.CanContainFormattedText)
            {
                // A null value encodes as an empty string. A non-string value makes the cast
                // throw.
                var bytes = Encoding.UTF8.GetBytes((string)parameter.Value ?? string.Empty);
                return Convert.ToBase64String(bytes);
            }

            // Other values go to the serializer unchanged and follow its own settings.
            return parameter.Value;
        }
    }
}
