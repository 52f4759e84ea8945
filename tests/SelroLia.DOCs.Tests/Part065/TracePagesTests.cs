/*
 * Writes three requests into a temporary trace database and reads them back by index, starting in
 * the middle, as the grid does when scrolled; it also round-trips one request through
 * BinaryFormatter. Each test instance makes its own temp folder named from a fresh GUID and
 * deletes it recursively on dispose, so tests running side by side never share a trace file.
 */
using System;
using System.IO;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Database.Profiler;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;
using SelroLia.DOCs.ServerProfiler.Common.Tracing;
using Xunit;

namespace SelroLia.DOCs.Tests.Part065
{
    // The rows of a live trace as the profiler's grid (064) reads them by index.
    public class TracePagesTests : IDisposable
    {
        readonly string _folder = Path.Combine(Path.GetTempPath(), "t65_pages_" + Guid.NewGuid().ToString("N"));

        public TracePagesTests() => Directory.CreateDirectory(_folder);

        public void Dispose() => Directory.Delete(_folder, true);

        /// <summary>
        /// Builds a request lasting one second with a single query, so QueryCount = 1 matches the
        /// one entry in Queries.
        /// </summary>
        static ServerRequestInfo Request(string name)
        {
            var start = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
            var request = new ServerRequestInfo
            {
                RequestName = name,
                ClientViewName = "Administrator #1",
                Description = "GetObjects",
                StartTime = start,
                EndTime = start.AddSeconds(1),
                QueryCount = 1,
            };
            request.Queries.Add(new DatabaseQueryInfo
            {
                Text = "select * from Users where Id = 1",
                ServerType = DatabaseServerType.PostgreSql,
                StartTime = start,
                EndTime = start.AddSeconds(1),
            });
            return request;
        }

        // The grid may first touch a page in its middle (scrolling); every index still gives its
        // own row.
        [Fact]
        public void RowsReadFromTheMiddleOfAPageAreTheirOwn()
        {
            using (var trace = new ServerRequestsInfo())
            {
                trace.Options = new TraceOptions { FilePath = _folder, FileName = "t65_live.db", DeleteDatabase = false, Temporary = true };
                trace.CreateDatabase();
                // InsertRange is awaited by blocking, so all three rows are in the database before
                // any index is read.
                trace.InsertRange(new[] { Request("r1"), Request("r2"), Request("r3") }).AsTask().Wait();
                // Sorting by name fixes the index order: 0 is r1, 1 is r2, 2 is r3.
                trace.AddSorting("asc", "tracerequest.RequestName");

                // Index 1 is read first; indexes 0 and 2 must then still give r1 and r3, not rows
                // shifted by a page loaded from index 1.
                Assert.Equal("r2", trace[1].RequestName);
                Assert.Equal("r1", trace[0].RequestName);
                Assert.Equal("r3", trace[2].RequestName);
            }
        }

        // A request of a binary trace keeps its query count when it is opened again.
        [Fact]
        public void BinaryRequestKeepsItsQueryCount()
        {
            var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, Request("r1"));
                // Rewound so Deserialize reads the object just written.
                stream.Position = 0;
                var opened = (ServerRequestInfo)formatter.Deserialize(stream);

                Assert.Equal(1, opened.QueryCount);
            }
        }
    }
}
