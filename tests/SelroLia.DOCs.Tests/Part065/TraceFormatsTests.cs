using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;
using SelroLia.DOCs.ServerProfiler.Common.Converters;
using SelroLia.DOCs.ServerProfiler.Common.Tracing;
using Xunit;

namespace SelroLia.DOCs.Tests.Part065
{
    // A trace as the profiler (064) keeps it: requests written to the SQLite trace database of a
    // live tab, then saved as .trace/.db (a backup of that database), .csv (its export) and .xml
    // (the requests serialized), and opened again as the profiler opens each.
    public class TraceFormatsTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "t22_trace_" + Guid.NewGuid().ToString("N"));

        public TraceFormatsTests() => Directory.CreateDirectory(_folder);

        public void Dispose() => Directory.Delete(_folder, true);

        static ServerRequestInfo Request(string name, int seconds)
        {
            var start = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
            var request = new ServerRequestInfo
            {
                RequestName = name,
                ClientViewName = "Administrator #1",
                Description = "GetObjects",
                StartTime = start,
                EndTime = start.AddSeconds(seconds),
                QueryCount = 1,
            };
            request.Queries.Add(new DatabaseQueryInfo
            {
                Text = "select * from Users where Id = 1",
                ServerType = DatabaseServerType.PostgreSql,
                StartTime = start,
                EndTime = start.AddSeconds(seconds),
            });
            return request;
        }

        // The live tab: a temporary trace database in the given folder.
        ServerRequestsInfo LiveTrace()
        {
            var trace = new ServerRequestsInfo();
            trace.Options = new TraceOptions { FilePath = _folder, FileName = "t22_live.db", DeleteDatabase = false, Temporary = true };
            trace.CreateDatabase();
            trace.InsertRange(new[] { Request("r1", 1), Request("r2", 3) }).AsTask().Wait();
            return trace;
        }

        // A saved trace opened read-only from its own folder (064's CreateTabItemAction), its
        // counts taken from its database as OpenTraceInNewTab takes them.
        ServerRequestsInfo Open(string path)
        {
            var trace = new ServerRequestsInfo();
            trace.Options = new TraceOptions
            {
                DeleteDatabase = false,
                RecreateDatabase = false,
                FileName = Path.GetFileName(path),
                FilePath = Path.GetDirectoryName(path),
                ReadOnly = true,
            };
            trace.CreateDatabase();
            trace.CountByFilter = 0;
            trace.Count = trace.CountByFilter;
            return trace;
        }

        [Theory]
        [InlineData(".trace")]
        [InlineData(".db")]
        public void SavedDatabaseOpensWithItsRequests(string extension)
        {
            string path = Path.Combine(_folder, "saved" + extension);
            using (var live = LiveTrace())
                live.Backup(path);

            using (var saved = Open(path))
            {
                saved.AddSorting("asc", "tracerequest.RequestName");
                // The grid reads the rows as far as the count goes.
                Assert.Equal(new[] { "r1", "r2" }, saved.Select(x => x.RequestName));
                var second = saved[1];
                Assert.Equal("r2", second.RequestName);
                Assert.Equal(TimeSpan.FromSeconds(3), second.Duration);
                // The queries are read when a request is opened.
                saved.GetDataAsync(second).AsTask().Wait();
                Assert.Equal("select * from Users where Id = 1", second.Queries.Single().Text);
            }
        }

        [Fact]
        public void CsvExportHasOneLineARequest()
        {
            string path = Path.Combine(_folder, "saved.csv");
            using (var live = LiveTrace())
                live.Export(path);

            var lines = File.ReadAllLines(path).OrderBy(x => x).ToArray();
            Assert.Equal(2, lines.Length);
            Assert.StartsWith("r1;Administrator #1;GetObjects;1;", lines[0]);
            Assert.StartsWith("r2;", lines[1]);
        }

        [Fact]
        public void XmlTraceOpensWithItsQueries()
        {
            string path = Path.Combine(_folder, "saved.xml");
            using (var stream = File.Create(path))
                XmlHelper.Serialize(stream, typeof(ObservableCollection<ServerRequestInfo>), new ObservableCollection<ServerRequestInfo> { Request("r1", 2) });

            var opened = XmlHelper.DeserializeFromFile<ObservableCollection<ServerRequestInfo>>(path);
            Assert.Equal("r1", opened.Single().RequestName);
            Assert.Equal(TimeSpan.FromSeconds(2), opened.Single().Duration);
            Assert.Equal("select * from Users where Id = 1", opened.Single().Queries.Single().Text);
        }

        // A trace of the older binary format: the requests written in parts one after another,
        // opened whole as 064 opens a .trace that is no trace database.
        [Fact]
        public void LegacyBinaryTraceOpensWithAllItsParts()
        {
            string path = Path.Combine(_folder, "legacy.trace");
            using (var stream = File.Create(path))
            {
                var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                formatter.Serialize(stream, new ObservableCollection<ServerRequestInfo> { Request("r1", 1), Request("r2", 2) });
                formatter.Serialize(stream, new ObservableCollection<ServerRequestInfo> { Request("r3", 3) });
            }

            var opened = BinarySerializerHelper.OpenBinary<ObservableCollection<ServerRequestInfo>>(path,
                ServerRequestInfo.DefragmentationMethod, TraceTypesDeserializationConverter.Instance);
            Assert.Equal(new[] { "r1", "r2", "r3" }, opened.Select(x => x.RequestName));
            Assert.Equal("select * from Users where Id = 1", opened[2].Queries.Single().Text);
        }
    }
}
