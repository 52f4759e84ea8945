// Stand-in for an Elasticsearch 7 server: an HTTP server on 127.0.0.1 that answers the requests
// NEST/Elasticsearch.Net send for the calls of 044 (SelroLia.DOCs.FullTextSearch): index create,
// exists, delete and mappings, ingest pipelines, document index/get/update/delete, bulk, search and
// scroll. It keeps what it is given in memory until it stops. Usage: Elasticsearch.exe [port]
// (9200 by default); Ctrl+C stops it.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Elasticsearch
{
    /// <summary>
    /// Main starts an HttpListener, accepts contexts in a background loop and hands each one to its
    /// own task. Handle reads the body and calls Route under one lock on the shared Store. Route
    /// maps the method and path to a Store call, and Write sends the resulting status and JSON.
    /// Refused requests (EsException) and unreadable JSON become Elasticsearch-style error bodies.
    /// </summary>
    internal static class Program
    {
        private static readonly Store _store = new Store();

        private static int Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 9200;
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();

            var stopped = new ManualResetEventSlim();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = listener.GetContext();
                    }
                    catch (Exception) when (!listener.IsListening)
                    {
                        return;
                    }

                    Task.Run(() => Handle(context));
                }
            });

            Console.WriteLine("Elasticsearch stand-in listening on http://127.0.0.1:" + port);
            stopped.Wait();
            listener.Stop();
            Console.WriteLine("Stopped");
            return 0;
        }

        private static void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            Response response;
            try
            {
                // Every request runs under this one lock, so requests are served one at a time,
                // unlike Elasticsearch, which handles them concurrently.
                lock (_store)
                    response = Route(request.HttpMethod, request.Url.AbsolutePath, request.QueryString, body);
            }
            catch (EsException e)
            {
                response = Response.Error(e.Status, e.Type, e.Reason, e.Index);
            }
            catch (JsonException e)
            {
                response = Response.Error(400, "parsing_exception", e.Message, null);
            }

            Console.WriteLine(request.HttpMethod + " " + request.Url.PathAndQuery + " -> " + response.Status);
            Write(context.Response, request.HttpMethod, response);
        }

        private static Response Route(string method, string path, System.Collections.Specialized.NameValueCollection query, string body)
        {
            string[] parts = path.Trim('/').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < parts.Length; i++)
                parts[i] = Uri.UnescapeDataString(parts[i]);

            if (parts.Length == 0 && (method == "GET" || method == "HEAD"))
                return Response.Ok(Store.Info());

            if (parts.Length == 3 && parts[0] == "_ingest" && parts[1] == "pipeline")
            {
                if (method == "PUT")
                    return _store.PutPipeline(parts[2], JObject.Parse(body));
                if (method == "DELETE")
                    return _store.DeletePipeline(parts[2]);
            }

            if (parts.Length == 2 && parts[0] == "_search" && parts[1] == "scroll")
            {
                JObject request = ParseBody(body);
                if (method == "GET" || method == "POST")
                    return _store.Scroll((string)request["scroll_id"] ?? query["scroll_id"]);
                if (method == "DELETE")
                    return _store.ClearScroll(request["scroll_id"]);
            }

            if (parts.Length >= 1 && !parts[0].StartsWith("_"))
            {
                string index = parts[0];
                if (parts.Length == 1)
                {
                    switch (method)
                    {
                        case "HEAD": return new Response(_store.IndexExists(index) ? 200 : 404, null);
                        case "PUT": return _store.CreateIndex(index, ParseBody(body));
                        case "DELETE": return _store.DeleteIndex(index);
                    }
                }
                else if (parts[1] == "_mapping" && parts.Length == 2)
                {
                    if (method == "GET")
                        return _store.GetMapping(index);
                    if (method == "PUT" || method == "POST")
                        return _store.PutMapping(index, ParseBody(body));
                }
                else if (parts[1] == "_doc" && parts.Length == 3)
                {
                    switch (method)
                    {
                        case "PUT":
                        case "POST": return _store.IndexDocument(index, parts[2], JObject.Parse(body), query["pipeline"]);
                        case "GET": return _store.GetDocument(index, parts[2]);
                        case "DELETE": return _store.DeleteDocument(index, parts[2]);
                    }
                }
                else if (parts[1] == "_update" && parts.Length == 3 && method == "POST")
                {
                    return _store.UpdateDocument(index, parts[2], JObject.Parse(body));
                }
                else if (parts[1] == "_bulk" && parts.Length == 2 && (method == "POST" || method == "PUT"))
                {
                    return _store.Bulk(index, body, query["pipeline"]);
                }
                else if (parts[1] == "_search" && parts.Length == 2 && (method == "GET" || method == "POST"))
                {
                    return _store.Search(index, ParseBody(body), query);
                }
            }

            throw new EsException(400, "illegal_argument_exception", "no handler found for uri [" + path + "] and method [" + method + "]");
        }

        private static JObject ParseBody(string body)
        {
            return string.IsNullOrWhiteSpace(body) ? new JObject() : JObject.Parse(body);
        }

        private static void Write(HttpListenerResponse response, string method, Response result)
        {
            response.StatusCode = result.Status;
            response.Headers["X-elastic-product"] = "Elasticsearch";
            response.ContentType = "application/json; charset=UTF-8";
            byte[] bytes = result.Body == null || method == "HEAD" ? new byte[0] : Encoding.UTF8.GetBytes(result.Body.ToString(Formatting.None));
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }
    }

    /// <summary>
    /// An answer: its HTTP status and JSON body.
    /// </summary>
    internal sealed class Response
    {
        public Response(int status, JToken body)
        {
            Status = status;
            Body = body;
        }

        public int Status { get; }

        public JToken Body { get; }

        public static Response Ok(JToken body) => new Response(200, body);

        public static Response Acknowledged() => Ok(new JObject { ["acknowledged"] = true });

        /// <summary>
        /// The error body Elasticsearch gives: the cause, its type and reason.
        /// </summary>
        public static Response Error(int status, string type, string reason, string index)
        {
            var cause = new JObject { ["type"] = type, ["reason"] = reason };
            if (index != null)
                cause["index"] = index;
            var error = (JObject)cause.DeepClone();
            error["root_cause"] = new JArray(cause);
            return new Response(status, new JObject { ["error"] = error, ["status"] = status });
        }
    }

    /// <summary>
    /// A request Elasticsearch refuses, with the status and error type it gives.
    /// </summary>
    internal sealed class EsException : Exception
    {
        public EsException(int status, string type, string reason, string index = null)
            : base(reason)
        {
            Status = status;
            Type = type;
            Reason = reason;
            Index = index;
        }

        public int Status { get; }

        public string Type { get; }

        public string Reason { get; }

        public string Index { get; }
    }
}
