/*
 * Carries two nested lists of GuidKey values, inserted and updated, and turns them into indented
 * JSON for a log description. GetDescription serializes the instance itself, so only the public
 * properties InsertedObjects and UpdatedObjects are written, under those names.
 */
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
    internal class DataExchangeDescriptionFieldLog
    {
        private readonly JsonSerializerOptions _options;

        public DataExchangeDescriptionFieldLog(List<List<GuidKey>> insertedObjects, List<List<GuidKey>> updatedObjects)
        {
            InsertedObjects = insertedObjects;
            UpdatedObjects = updatedObjects;

            _options = new JsonSerializerOptions()
            {
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
                WriteIndented = true
            };
        }

        public List<List<GuidKey>> InsertedObjects { get; private set; }

        public List<List<GuidKey>> UpdatedObjects { get; private set; }

        public string GetDescription()
        {
            return JsonSerializer.Serialize(this, _options);
        }
    }
}
