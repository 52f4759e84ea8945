/*
 * Turns values into marked JSON text and back. Serialize prepends the fixed marker to the JSON.
 * Deserialize requires that marker after any leading whitespace, parses the rest and reports a
 * missing marker or bad JSON as InvalidOperationException quoting the response.
 */
using System;
using System.Text.Json;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.FileConversionShared.Serializers
{
    public static class ConversionSerializationService
    {
        private const string _tag = "__FCS_RESPONSE__";

        /// <summary>
        /// Leading whitespace is ignored; a null response throws NullReferenceException here rather
        /// than returning false.
        /// </summary>
        public static bool IsValidWorkerResponse(string response) => response.TrimStart().StartsWith(_tag);

        public static T Deserialize<T>(string response)
        {
            if (string.IsNullOrEmpty(response))
                throw new ArgumentNullException(nameof(response));

            if (!IsValidWorkerResponse(response))
                throw new InvalidOperationException($"Worker returned an invalid response: '{response.TrimMax(500)}'");

            try
            {
                // TrimStart is repeated so the cut lands right after the marker, e.g. "
                // __FCS_RESPONSE__{}" leaves "{}".
                var body = response.TrimStart().Substring(_tag.Length);

                // A body of "null" yields null for reference types instead of throwing.
                return JsonSerializer.Deserialize<T>(body);
            }
            catch (JsonException ex)
            {
                throw new InvalidOperationException($"Worker returned a non-JSON response: '{response.TrimMax(500)}'", ex);
            }
        }

        public static string Serialize<T>(T value)
        {
            var serializedValue = JsonSerializer.Serialize(value);
            return _tag + serializedValue;
        }
    }
}
