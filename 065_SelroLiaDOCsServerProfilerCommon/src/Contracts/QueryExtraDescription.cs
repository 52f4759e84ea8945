/*
 * Groups descriptive data about one profiled request. TableNames and TableCount are recomputed
 * from DbReaderResults on every read, so duplicates are counted and a null table name makes
 * TableNames throw.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.ServerProfiler.Common.Contracts
{
    public sealed class QueryExtraDescription
    {
        public string RequestName { get; set; }

        public string ClientInfo { get; set; }

        public string DatabaseInfo { get; set; }

        public IList<DbDataReaderResult> DbReaderResults { get; set; } = new List<DbDataReaderResult>();

        public int ParamsCount { get; set; }

        public List<string> TableNames => DbReaderResults.Select(r => r.TableName.ToString()).ToList();

        public int TableCount => DbReaderResults.Count;
    }
}
