/*
 * Appends a bare line feed to the writer's output, outside any JSON token.
 */
using Newtonsoft.Json;

namespace SelroLia.DOCs.FullTextSearch.Extensions
{
    public static class JsonWriterExtension
    {
        public static void WriteNewLine(this JsonWriter writer)
        {
            writer.WriteRaw("\n");
        }
    }
}
