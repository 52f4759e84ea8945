using System;
using Elasticsearch.Net;
using Newtonsoft.Json.Linq;

namespace SelroLia.DOCs.FullTextSearch.Extensions
{
    /// <summary>
    /// Reads values from the JSON body of a low-level search server response by a path of
    /// property names, e.g. ("hits", "total", "value").
    /// </summary>
    public static class StringResponseExtension
    {
        /// <summary>
        /// Whether the body holds a non-null value at the path; an empty or non-JSON body holds none.
        /// </summary>
        public static bool ContainsData(this StringResponse response, params string[] path)
        {
            var token = SelectToken(response, path);
            return token != null && token.Type != JTokenType.Null;
        }

        /// <summary>
        /// The value at the path; throws when the body holds none there.
        /// </summary>
        public static T GetValue<T>(this StringResponse response, params string[] path)
        {
            var token = SelectToken(response, path);
            if (token == null || token.Type == JTokenType.Null)
            {
                throw new InvalidOperationException($"The response holds no value at '{string.Join(".", path)}'.");
            }

            return token.ToObject<T>();
        }

        private static JToken SelectToken(StringResponse response, string[] path)
        {
            if (response == null)
                throw new ArgumentNullException(nameof(response));
            if (path == null)
                throw new ArgumentNullException(nameof(path));

            if (string.IsNullOrWhiteSpace(response.Body))
                return null;

            JToken token;
            try
            {
                token = JToken.Parse(response.Body);
            }
            catch (Newtonsoft.Json.JsonReaderException)
            {
                return null;
            }

            foreach (var name in path)
            {
                token = (token as JObject)?[name];
                if (token == null)
                    return null;
            }

            return token;
        }
    }
}
