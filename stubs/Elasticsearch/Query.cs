// Stand-in for an Elasticsearch 7 server: the query DSL its searches use (match_all, match,
// match_phrase, multi_match, bool) matched against a document's fields. Text is analyzed as the
// standard analyzer does it, for every analyzer name (no language stemming or stop words):
// lowercased words of letters and digits; keyword fields keep their whole value. Scores are not
// computed: a search answers its matches in index order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Elasticsearch
{
    internal static class Query
    {
        private static readonly Regex _word = new Regex(@"[\p{L}\p{N}_]+", RegexOptions.Compiled);

        public static IEnumerable<string> Analyze(string text) =>
            _word.Matches(text.ToLowerInvariant()).Cast<Match>().Select(m => m.Value);

        /// <summary>
        /// Whether a field name matches a name pattern in which "*" stands for any characters.
        /// </summary>
        public static bool FieldMatches(string pattern, string field)
        {
            int boost = pattern.IndexOf('^');
            if (boost >= 0)
                pattern = pattern.Substring(0, boost);
            return Regex.IsMatch(field, "^" + Regex.Escape(pattern).Replace(@"\*", ".*") + "$");
        }

        /// <summary>
        /// Whether the document (its tokens by field) matches the query.
        /// </summary>
        public static bool Matches(JToken query, Dictionary<string, List<string>> fields)
        {
            var clause = ((JObject)query).Properties().Single();
            switch (clause.Name)
            {
                case "match_all":
                    return true;
                case "bool":
                    return Bool((JObject)clause.Value, fields);
                case "match":
                case "match_phrase":
                    var field = ((JObject)clause.Value).Properties().Single();
                    var options = field.Value as JObject ?? new JObject { ["query"] = field.Value };
                    var values = Fields(new[] { field.Name }, fields);
                    return clause.Name == "match"
                        ? values.Any(tokens => Terms(tokens, (string)options["query"], (string)options["operator"]))
                        : values.Any(tokens => Phrase(tokens, (string)options["query"]));
                case "multi_match":
                    var multi = (JObject)clause.Value;
                    var patterns = multi["fields"] is JArray list ? list.Select(t => (string)t) : multi["fields"] != null ? new[] { (string)multi["fields"] } : new[] { "*" };
                    string text = (string)multi["query"];
                    string type = (string)multi["type"] ?? "best_fields";
                    if (type != "best_fields" && type != "most_fields" && type != "phrase")
                        throw new EsException(400, "parsing_exception", "[multi_match] query type [" + type + "] is not supported here");
                    return Fields(patterns, fields).Any(tokens => type == "phrase" ? Phrase(tokens, text) : Terms(tokens, text, (string)multi["operator"]));
                default:
                    throw new EsException(400, "parsing_exception", "unknown query [" + clause.Name + "]");
            }
        }

        /// <summary>
        /// must and filter clauses all match, must_not none, and should at least
        /// minimum_should_match (one when the query has only should clauses).
        /// </summary>
        private static bool Bool(JObject query, Dictionary<string, List<string>> fields)
        {
            IEnumerable<JToken> Clauses(string name) => query[name] is JArray array ? array : query[name] != null ? new[] { query[name] } : Enumerable.Empty<JToken>();

            var must = Clauses("must").Concat(Clauses("filter")).ToList();
            var should = Clauses("should").ToList();
            int minimum = query["minimum_should_match"] != null
                ? int.Parse(query["minimum_should_match"].ToString())
                : must.Count == 0 && should.Count > 0 ? 1 : 0;

            return must.All(q => Matches(q, fields))
                && !Clauses("must_not").Any(q => Matches(q, fields))
                && should.Count(q => Matches(q, fields)) >= minimum;
        }

        private static IEnumerable<List<string>> Fields(IEnumerable<string> patterns, Dictionary<string, List<string>> fields) =>
            fields.Where(f => patterns.Any(p => FieldMatches(p, f.Key))).Select(f => f.Value);

        /// <summary>
        /// The query's words found in the field: any of them ("or", the default) or all ("and").
        /// A query with no words matches nothing.
        /// </summary>
        private static bool Terms(List<string> tokens, string text, string @operator)
        {
            var terms = Analyze(text ?? string.Empty).ToList();
            if (terms.Count == 0)
                return false;
            return string.Equals(@operator, "and", StringComparison.OrdinalIgnoreCase)
                ? terms.All(tokens.Contains)
                : terms.Any(tokens.Contains);
        }

        /// <summary>
        /// The query's words one after another in the field.
        /// </summary>
        private static bool Phrase(List<string> tokens, string text)
        {
            var terms = Analyze(text ?? string.Empty).ToList();
            if (terms.Count == 0)
                return false;
            for (int start = 0; start + terms.Count <= tokens.Count; start++)
            {
                if (!terms.Where((term, i) => tokens[start + i] != term).Any())
                    return true;
            }

            return false;
        }
    }
}
