// Stand-in for an Elasticsearch 7 server: the indices (mappings and documents), ingest pipelines
// and scroll contexts it keeps in memory, and the answers Elasticsearch gives to each request on
// them. One shard per index: documents are kept and returned in the order they were last written
// (the "_doc" sort); routing and preference choose nothing. Text is analyzed as in Query.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Elasticsearch
{
    /// <summary>
    /// Keeps indices, ingest pipelines and scroll contexts in dictionaries and answers each request
    /// with a JSON body and HTTP status in the shape Elasticsearch uses. Writes run any named
    /// pipeline on the source, create the index when it is missing, check the mapping, then store
    /// the document. Searches collect every match at once and page through them with a
    /// ScrollContext. Failures are thrown as EsException with status and error type; Bulk catches
    /// them and turns each one into an error for its item.
    /// </summary>
    internal sealed class Store
    {
        private const int DefaultTrackTotalHits = 10000;

        private readonly Dictionary<string, IndexData> _indices = new Dictionary<string, IndexData>();
        private readonly Dictionary<string, JObject> _pipelines = new Dictionary<string, JObject>();
        private readonly Dictionary<string, ScrollContext> _scrolls = new Dictionary<string, ScrollContext>();

        /// <summary>
        /// Always reports the same fixed version and tagline, and leaves out cluster_uuid and the
        /// build details that an Elasticsearch node adds to this answer.
        /// </summary>
        public static JObject Info() => new JObject
        {
            ["name"] = Environment.MachineName,
            ["cluster_name"] = "elasticsearch",
            ["version"] = new JObject { ["number"] = "7.17.5", ["build_flavor"] = "default", ["lucene_version"] = "8.11.1" },
            ["tagline"] = "You Know, for Search",
        };

        #region Indices

        public bool IndexExists(string name) => _indices.ContainsKey(name);

        public Response CreateIndex(string name, JObject body)
        {
            if (_indices.ContainsKey(name))
                throw new EsException(400, "resource_already_exists_exception", "index [" + name + "] already exists", name);

            var index = NewIndex(name);
            if (body["mappings"] is JObject mappings)
            {
                index.Dynamic = (string)mappings["dynamic"] ?? index.Dynamic;
                if (mappings["properties"] is JObject properties)
                    index.AddProperties(string.Empty, properties);
            }

            _indices.Add(name, index);
            return Response.Ok(new JObject { ["acknowledged"] = true, ["shards_acknowledged"] = true, ["index"] = name });
        }

        public Response DeleteIndex(string name)
        {
            // Takes one exact name: comma lists and wildcards are looked up as literal names and
            // so give index_not_found, while Elasticsearch resolves them.
            GetIndex(name);
            _indices.Remove(name);
            return Response.Acknowledged();
        }

        public Response GetMapping(string name)
        {
            var index = GetIndex(name);
            var mappings = new JObject();
            if (index.Dynamic != "true")
                mappings["dynamic"] = index.Dynamic;
            mappings["properties"] = index.MappingProperties();
            return Response.Ok(new JObject { [name] = new JObject { ["mappings"] = mappings } });
        }

        public Response PutMapping(string name, JObject body)
        {
            var index = GetIndex(name);
            // Only "properties" is applied: a "dynamic" setting in the body is ignored here, while
            // Elasticsearch updates it.
            if (body["properties"] is JObject properties)
                index.AddProperties(string.Empty, properties);
            return Response.Acknowledged();
        }

        private IndexData GetIndex(string name)
        {
            if (!_indices.TryGetValue(name, out var index))
                throw new EsException(404, "index_not_found_exception", "no such index [" + name + "]", name);
            return index;
        }

        /// <summary>
        /// Index names as Elasticsearch allows them: lowercase, none of its reserved characters.
        /// </summary>
        private static IndexData NewIndex(string name)
        {
            if (name != name.ToLowerInvariant())
                throw new EsException(400, "invalid_index_name_exception", "Invalid index name [" + name + "], must be lowercase", name);
            // Names starting with "_", and the names "." and "..", pass this check, though
            // Elasticsearch rejects them.
            if (name.IndexOfAny(new[] { ' ', '"', '*', '\\', '<', '|', ',', '>', '/', '?', '#', ':' }) >= 0 || name.StartsWith("-") || name.StartsWith("+"))
                throw new EsException(400, "invalid_index_name_exception", "Invalid index name [" + name + "], must not contain the characters [ , \", *, \\, <, |, ,, >, /, ?, #, :]", name);
            return new IndexData(name);
        }

        #endregion

        #region Pipelines

        public Response PutPipeline(string id, JObject body)
        {
            foreach (var processor in (body["processors"] as JArray ?? new JArray()).OfType<JObject>())
            {
                string type = processor.Properties().First().Name;
                // Only these three processors are known: where Elasticsearch accepts its other
                // processors, such as rename or lowercase, this throws parse_exception.
                if (type != "attachment" && type != "set" && type != "remove")
                    throw new EsException(400, "parse_exception", "No processor type exists with name [" + type + "]");
            }

            _pipelines[id] = body;
            return Response.Acknowledged();
        }

        public Response DeletePipeline(string id)
        {
            if (!_pipelines.Remove(id))
                throw new EsException(404, "resource_not_found_exception", "pipeline [" + id + "] is missing");
            return Response.Acknowledged();
        }

        /// <summary>
        /// Runs the pipeline's processors over the document in order.
        /// </summary>
        private void RunPipeline(string id, JObject source)
        {
            if (!_pipelines.TryGetValue(id, out var pipeline))
                throw new EsException(400, "illegal_argument_exception", "pipeline with id [" + id + "] does not exist");

            foreach (var processor in (pipeline["processors"] as JArray ?? new JArray()).OfType<JObject>())
            {
                var property = processor.Properties().First();
                var settings = (JObject)property.Value;
                switch (property.Name)
                {
                    case "attachment":
                        Attachment(settings, source);
                        break;
                    case "set":
                        string target = (string)settings["field"];
                        JToken value = settings["value"];
                        SetPath(source, target, value.Type == JTokenType.String ? new JValue(Render((string)value, source)) : value.DeepClone());
                        break;
                    case "remove":
                        var fields = settings["field"] is JArray list ? list.Select(t => (string)t) : new[] { (string)settings["field"] };
                        foreach (string field in fields)
                        {
                            if (!RemovePath(source, field) && settings.Value<bool?>("ignore_missing") != true)
                                throw new EsException(400, "illegal_argument_exception", "field [" + field + "] not present as part of path [" + field + "]");
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The attachment processor: the field holds a file's bytes in base64; its text goes to the
        /// target field's "content". Only text files are read (as UTF-8, or as their byte order mark
        /// says); other formats are not parsed.
        /// </summary>
        private static void Attachment(JObject settings, JObject source)
        {
            string field = (string)settings["field"];
            JToken value = GetPath(source, field);
            if (value == null)
            {
                if (settings.Value<bool?>("ignore_missing") == true)
                    return;
                throw new EsException(400, "illegal_argument_exception", "field [" + field + "] not present as part of path [" + field + "]");
            }

            byte[] bytes;
            try
            {
                bytes = Convert.FromBase64String((string)value);
            }
            catch (FormatException e)
            {
                throw new EsException(400, "illegal_argument_exception", e.Message);
            }

            string text;
            using (var reader = new StreamReader(new MemoryStream(bytes), Encoding.UTF8, true))
                text = reader.ReadToEnd().Trim();

            int limit = settings.Value<int?>("indexed_chars") ?? 100000;
            if (limit >= 0 && text.Length > limit)
                text = text.Substring(0, limit);

            var properties = settings["properties"] as JArray;
            // Only content and content_length are produced, while Elasticsearch's attachment
            // processor also adds fields such as content_type, language and title by default.
            var attachment = new JObject();
            if (properties == null || properties.Any(p => (string)p == "content"))
                attachment["content"] = text;
            if (properties == null || properties.Any(p => (string)p == "content_length"))
                attachment["content_length"] = text.Length;
            SetPath(source, (string)settings["target_field"] ?? "attachment", attachment);
        }

        /// <summary>
        /// A set processor's value template: each {{field}} is the document's value there.
        /// </summary>
        private static string Render(string template, JObject source)
        {
            return System.Text.RegularExpressions.Regex.Replace(template, @"\{\{\s*([^}\s]+)\s*\}\}", m =>
            {
                JToken value = GetPath(source, m.Groups[1].Value);
                return value == null ? string.Empty : value.Type == JTokenType.String ? (string)value : value.ToString(Newtonsoft.Json.Formatting.None);
            });
        }

        private static JToken GetPath(JObject source, string path)
        {
            JToken current = source;
            foreach (string name in path.Split('.'))
            {
                if (!(current is JObject o) || !o.TryGetValue(name, out current))
                    return source[path];
            }

            return current;
        }

        private static void SetPath(JObject source, string path, JToken value)
        {
            string[] names = path.Split('.');
            JObject current = source;
            for (int i = 0; i < names.Length - 1; i++)
            {
                if (!(current[names[i]] is JObject next))
                    current[names[i]] = next = new JObject();
                current = next;
            }

            current[names[names.Length - 1]] = value;
        }

        private static bool RemovePath(JObject source, string path)
        {
            if (source.Remove(path))
                return true;

            string[] names = path.Split('.');
            JObject current = source;
            for (int i = 0; i < names.Length - 1; i++)
            {
                if (!(current[names[i]] is JObject next))
                    return false;
                current = next;
            }

            return current.Remove(names[names.Length - 1]);
        }

        #endregion

        #region Documents

        public Response IndexDocument(string indexName, string id, JObject source, string pipeline, bool create = false)
        {
            if (pipeline != null)
                RunPipeline(pipeline, source);

            if (!_indices.TryGetValue(indexName, out var index))
                _indices.Add(indexName, index = NewIndex(indexName));

            // A null id is stored as it is, with no id generated; Elasticsearch makes an id for a
            // document indexed without one.
            var existing = index.Find(id);
            if (create && existing != null)
                throw new EsException(409, "version_conflict_engine_exception", "[" + id + "]: version conflict, document already exists (current version [" + existing.Version + "])", indexName);

            index.CheckFields(source);
            var document = index.Write(id, source);
            return new Response(existing == null ? 201 : 200, WriteResult(index, document, existing == null ? "created" : "updated"));
        }

        public Response GetDocument(string indexName, string id)
        {
            var index = GetIndex(indexName);
            var document = index.Find(id);
            var result = new JObject { ["_index"] = indexName, ["_type"] = "_doc", ["_id"] = id };
            if (document == null)
            {
                result["found"] = false;
                return new Response(404, result);
            }

            result["_version"] = document.Version;
            result["_seq_no"] = document.SeqNo;
            result["_primary_term"] = 1;
            result["found"] = true;
            result["_source"] = document.Source.DeepClone();
            return Response.Ok(result);
        }

        public Response UpdateDocument(string indexName, string id, JObject body)
        {
            var index = GetIndex(indexName);
            var document = index.Find(id);
            if (document == null)
                throw new EsException(404, "document_missing_exception", "[_doc][" + id + "]: document missing", indexName);

            var merged = (JObject)document.Source.DeepClone();
            // Only "doc" is merged: script, upsert and doc_as_upsert are ignored. A missing
            // document therefore always fails above, where Elasticsearch would create it from the
            // upsert.
            if (body["doc"] is JObject doc)
                merged.Merge(doc, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace });
            if (JToken.DeepEquals(merged, document.Source))
                return Response.Ok(WriteResult(index, document, "noop"));

            index.CheckFields(merged);
            return Response.Ok(WriteResult(index, index.Write(id, merged), "updated"));
        }

        public Response DeleteDocument(string indexName, string id)
        {
            var index = GetIndex(indexName);
            var document = index.Remove(id);
            if (document == null)
                return new Response(404, new JObject { ["_index"] = indexName, ["_type"] = "_doc", ["_id"] = id, ["result"] = "not_found" });
            return Response.Ok(WriteResult(index, document, "deleted"));
        }

        private static JObject WriteResult(IndexData index, Document document, string result) => new JObject
        {
            ["_index"] = index.Name,
            ["_type"] = "_doc",
            ["_id"] = document.Id,
            ["_version"] = document.Version,
            ["result"] = result,
            ["_shards"] = new JObject { ["total"] = 1, ["successful"] = 1, ["failed"] = 0 },
            ["_seq_no"] = document.SeqNo,
            ["_primary_term"] = 1,
        };

        /// <summary>
        /// Newline-separated actions (index, create, update, delete), each answered on its own.
        /// </summary>
        public Response Bulk(string indexName, string body, string pipeline)
        {
            var lines = new Queue<string>(body.Split('\n').Where(l => !string.IsNullOrWhiteSpace(l)));
            var items = new JArray();
            bool errors = false;
            while (lines.Count > 0)
            {
                var action = JObject.Parse(lines.Dequeue()).Properties().First();
                var meta = (JObject)action.Value;
                string index = (string)meta["_index"] ?? indexName;
                string id = (string)meta["_id"];
                string itemPipeline = (string)meta["pipeline"] ?? pipeline;
                JObject source = action.Name == "delete" ? null : JObject.Parse(lines.Dequeue());

                Response response;
                try
                {
                    switch (action.Name)
                    {
                        case "index": response = IndexDocument(index, id, source, itemPipeline); break;
                        case "create": response = IndexDocument(index, id, source, itemPipeline, true); break;
                        case "update": response = UpdateDocument(index, id, source); break;
                        case "delete": response = DeleteDocument(index, id); break;
                        default: throw new EsException(400, "illegal_argument_exception", "Malformed action/metadata line, expected one of [create, delete, index, update] but found [" + action.Name + "]");
                    }
                }
                catch (EsException e)
                {
                    response = Response.Error(e.Status, e.Type, e.Reason, e.Index ?? index);
                }

                var item = response.Body["error"] is JObject error
                    ? new JObject { ["_index"] = index, ["_type"] = "_doc", ["_id"] = id, ["status"] = response.Status, ["error"] = new JObject(error.Properties().Where(p => p.Name != "root_cause")) }
                    : (JObject)response.Body;
                item["status"] = response.Status;
                errors |= response.Status >= 300 && !(action.Name == "delete" && response.Status == 404);
                items.Add(new JObject { [action.Name] = item });
            }

            return Response.Ok(new JObject { ["took"] = 0, ["errors"] = errors, ["items"] = items });
        }

        #endregion

        #region Search

        public Response Search(string indexNames, JObject body, System.Collections.Specialized.NameValueCollection parameters)
        {
            // Keys such as aggs, highlight and post_filter are rejected here, though Elasticsearch
            // accepts them.
            var known = new[] { "query", "from", "size", "_source", "sort", "track_scores", "track_total_hits", "version" };
            foreach (var property in body.Properties())
            {
                if (!known.Contains(property.Name))
                    throw new EsException(400, "parsing_exception", "Unknown key for a " + property.Value.Type.ToString().ToUpperInvariant() + " in [" + property.Name + "].");
            }

            // Names are split on commas but not expanded: wildcards and aliases, which
            // Elasticsearch resolves, give index_not_found.
            var indices = indexNames.Split(',').Select(GetIndex).ToList();
            JToken query = body["query"] ?? new JObject { ["match_all"] = new JObject() };
            var matches = indices.SelectMany(index => index.Documents.Where(d => Query.Matches(query, index.SearchableFields(d.Source))).Select(d => (index, d))).ToList();

            int from = ParseInt(parameters["from"]) ?? body.Value<int?>("from") ?? 0;
            int size = ParseInt(parameters["size"]) ?? body.Value<int?>("size") ?? 10;
            var search = new ScrollContext
            {
                Matches = matches,
                Position = from,
                Size = size,
                Sorted = body["sort"] != null,
                TrackScores = body.Value<bool?>("track_scores") == true,
                Source = body["_source"],
                TrackTotalHits = parameters["track_total_hits"] ?? body["track_total_hits"]?.ToString() ?? DefaultTrackTotalHits.ToString(),
            };

            JObject result = search.NextPage();
            if (parameters["scroll"] != null)
            {
                string id = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                // The scroll keep-alive is not read, so a context stays until ClearScroll removes
                // it; Elasticsearch drops it once its keep-alive passes.
                _scrolls.Add(id, search);
                result["_scroll_id"] = id;
            }

            return Response.Ok(result);
        }

        public Response Scroll(string id)
        {
            if (id == null || !_scrolls.TryGetValue(id, out var search))
                throw new EsException(404, "search_context_missing_exception", "No search context found for id [" + id + "]");

            JObject result = search.NextPage();
            result["_scroll_id"] = id;
            return Response.Ok(result);
        }

        public Response ClearScroll(JToken ids)
        {
            var list = ids is JArray array ? array.Select(t => (string)t) : new[] { (string)ids };
            int freed = list.Count(id => id != null && _scrolls.Remove(id));
            return new Response(freed > 0 ? 200 : 404, new JObject { ["succeeded"] = true, ["num_freed"] = freed });
        }

        private static int? ParseInt(string value) => int.TryParse(value, out int result) ? result : (int?)null;

        /// <summary>
        /// A search's matching documents and the page a scroll goes on from.
        /// </summary>
        private sealed class ScrollContext
        {
            public List<(IndexData Index, Document Document)> Matches;
            public int Position;
            public int Size;
            public bool Sorted;
            public bool TrackScores;
            public JToken Source;
            public string TrackTotalHits;

            public JObject NextPage()
            {
                var hits = new JArray();
                foreach (var (index, document) in Matches.Skip(Position).Take(Size))
                {
                    var hit = new JObject
                    {
                        ["_index"] = index.Name,
                        ["_type"] = "_doc",
                        ["_id"] = document.Id,
                        ["_score"] = Sorted && !TrackScores ? null : (JToken)1.0,
                        ["_source"] = FilterSource(document.Source, Source),
                    };
                    if (Sorted)
                        hit["sort"] = new JArray(index.Documents.IndexOf(document));
                    hits.Add(hit);
                }

                Position += Size;
                // "took" is always 0 here, not the milliseconds the search took.
                var result = new JObject
                {
                    ["took"] = 0,
                    ["timed_out"] = false,
                    ["_shards"] = new JObject { ["total"] = 1, ["successful"] = 1, ["skipped"] = 0, ["failed"] = 0 },
                };
                var hitsObject = new JObject();
                if (TrackTotalHits != "false" && TrackTotalHits != "False")
                {
                    int limit = TrackTotalHits == "true" || TrackTotalHits == "True" ? int.MaxValue : int.Parse(TrackTotalHits);
                    hitsObject["total"] = new JObject
                    {
                        ["value"] = Math.Min(Matches.Count, limit),
                        ["relation"] = Matches.Count > limit ? "gte" : "eq",
                    };
                }

                hitsObject["max_score"] = Sorted && !TrackScores || Matches.Count == 0 ? null : (JToken)1.0;
                hitsObject["hits"] = hits;
                result["hits"] = hitsObject;
                return result;
            }

            /// <summary>
            /// The "_source" option: false, a field list, or includes/excludes lists.
            /// </summary>
            private static JToken FilterSource(JObject source, JToken filter)
            {
                if (filter == null || filter.Type == JTokenType.Boolean && (bool)filter)
                    return source.DeepClone();
                if (filter.Type == JTokenType.Boolean)
                    return null;

                // "excludes" is ignored, and includes are matched only against top-level field
                // names; Elasticsearch applies excludes and matches dotted paths into objects.
                JToken includes = filter is JObject o ? o["includes"] : filter;
                var fields = includes == null ? null : includes is JArray a ? a.Select(t => (string)t).ToList() : new List<string> { (string)includes };
                var result = new JObject();
                foreach (var property in source.Properties())
                {
                    if (fields == null || fields.Any(f => Query.FieldMatches(f, property.Name)))
                        result[property.Name] = property.Value.DeepClone();
                }

                return result;
            }
        }

        #endregion
    }

    /// <summary>
    /// A stored document: its id, source and write counters.
    /// </summary>
    internal sealed class Document
    {
        public string Id;
        public JObject Source;
        public long Version;
        public long SeqNo;
    }

    /// <summary>
    /// An index: its field mappings (by dotted path) and documents, in the order last written.
    /// </summary>
    internal sealed class IndexData
    {
        private static readonly string[] _analyzers =
        {
            "standard", "simple", "whitespace", "stop", "keyword", "pattern", "fingerprint",
            "arabic", "armenian", "basque", "bengali", "brazilian", "bulgarian", "catalan", "cjk", "czech", "danish", "dutch",
            "english", "estonian", "finnish", "french", "galician", "german", "greek", "hindi", "hungarian", "indonesian",
            "irish", "italian", "latvian", "lithuanian", "norwegian", "persian", "portuguese", "romanian", "russian",
            "sorani", "spanish", "swedish", "turkish", "thai",
        };

        private readonly Dictionary<string, JObject> _fields = new Dictionary<string, JObject>();
        private long _seqNo;

        public IndexData(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public string Dynamic { get; set; } = "true";

        public List<Document> Documents { get; } = new List<Document>();

        public Document Find(string id) => Documents.FirstOrDefault(d => d.Id == id);

        public Document Write(string id, JObject source)
        {
            var existing = Find(id);
            if (existing != null)
                Documents.Remove(existing);
            var document = new Document { Id = id, Source = source, Version = (existing?.Version ?? 0) + 1, SeqNo = _seqNo++ };
            Documents.Add(document);
            return document;
        }

        public Document Remove(string id)
        {
            var document = Find(id);
            if (document != null)
            {
                Documents.Remove(document);
                document.Version++;
                document.SeqNo = _seqNo++;
            }

            return document;
        }

        /// <summary>
        /// Adds mapped fields; a field keeps its type, and an analyzer must be one Elasticsearch has.
        /// </summary>
        public void AddProperties(string prefix, JObject properties)
        {
            foreach (var property in properties.Properties())
            {
                var definition = (JObject)property.Value;
                string path = prefix + property.Name;
                if (definition["properties"] is JObject inner)
                {
                    AddProperties(path + ".", inner);
                    continue;
                }

                foreach (var analyzer in definition.DescendantsAndSelf().OfType<JProperty>().Where(p => p.Name == "analyzer"))
                {
                    if (!_analyzers.Contains((string)analyzer.Value))
                        throw new EsException(400, "mapper_parsing_exception", "analyzer [" + analyzer.Value + "] has not been configured in mappings", Name);
                }

                if (_fields.TryGetValue(path, out var existing) && (string)existing["type"] != (string)definition["type"])
                    throw new EsException(400, "illegal_argument_exception", "mapper [" + path + "] cannot be changed from type [" + existing["type"] + "] to [" + definition["type"] + "]", Name);
                _fields[path] = definition;
            }
        }

        /// <summary>
        /// The mapped fields as nested "properties", as Elasticsearch shows them.
        /// </summary>
        public JObject MappingProperties()
        {
            var result = new JObject();
            foreach (var field in _fields)
            {
                string[] names = field.Key.Split('.');
                JObject current = result;
                for (int i = 0; i < names.Length - 1; i++)
                {
                    if (!(current[names[i]] is JObject node))
                        current[names[i]] = node = new JObject { ["properties"] = new JObject() };
                    current = (JObject)node["properties"];
                }

                current[names[names.Length - 1]] = field.Value.DeepClone();
            }

            return result;
        }

        /// <summary>
        /// Each value of the document must have a mapped field under a strict mapping; otherwise a
        /// new field is mapped from its value (text for strings).
        /// </summary>
        public void CheckFields(JObject source)
        {
            foreach (var leaf in Leaves(source, string.Empty))
            {
                if (_fields.ContainsKey(leaf.Key) || Dynamic == "false")
                    continue;
                if (Dynamic == "strict")
                    throw new EsException(400, "strict_dynamic_mapping_exception", "mapping set to strict, dynamic introduction of [" + leaf.Key + "] within [_doc] is not allowed", Name);

                JToken value = leaf.Value is JArray array ? array.FirstOrDefault() : leaf.Value;
                // A new string field is mapped as text alone; Elasticsearch's dynamic mapping adds
                // a keyword sub-field and maps date-like strings as date.
                string type = value?.Type == JTokenType.Integer ? "long" : value?.Type == JTokenType.Float ? "float" : value?.Type == JTokenType.Boolean ? "boolean" : "text";
                _fields[leaf.Key] = new JObject { ["type"] = type };
            }
        }

        /// <summary>
        /// The document's text by searchable field: text and keyword fields that are indexed, with
        /// their sub-fields ("fields" of the mapping).
        /// </summary>
        public Dictionary<string, List<string>> SearchableFields(JObject source)
        {
            var result = new Dictionary<string, List<string>>();
            foreach (var leaf in Leaves(source, string.Empty))
            {
                if (!_fields.TryGetValue(leaf.Key, out var definition) || definition.Value<bool?>("index") == false)
                    continue;

                var values = (leaf.Value is JArray array ? array.Children().ToList() : new List<JToken> { leaf.Value }).Where(v => v.Type != JTokenType.Null).Select(v => v.ToString()).ToList();
                Add(result, leaf.Key, definition, values);
                if (definition["fields"] is JObject subFields)
                {
                    foreach (var sub in subFields.Properties())
                        Add(result, leaf.Key + "." + sub.Name, (JObject)sub.Value, values);
                }
            }

            return result;
        }

        private static void Add(Dictionary<string, List<string>> fields, string path, JObject definition, List<string> values)
        {
            string type = (string)definition["type"];
            if (type == "text")
                fields[path] = values.SelectMany(Query.Analyze).ToList();
            else if (type == "keyword")
                fields[path] = values;
        }

        private static IEnumerable<KeyValuePair<string, JToken>> Leaves(JObject source, string prefix)
        {
            foreach (var property in source.Properties())
            {
                if (property.Value is JObject inner)
                {
                    foreach (var leaf in Leaves(inner, prefix + property.Name + "."))
                        yield return leaf;
                }
                else
                {
                    yield return new KeyValuePair<string, JToken>(prefix + property.Name, property.Value);
                }
            }
        }
    }
}
