using System;
using System.IO;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.SqlMapper.Databases;
using Xunit;

namespace SelroLia.DOCs.Tests.Part072
{
    /// <summary>
    /// A command with several result sets, read into one data set with a page size, gives a table
    /// for each result set.
    /// </summary>
    public class MultipleResultPagingTests
    {
        [Fact]
        public void SQLitePagedDataSetKeepsLaterResultSets()
        {
            string file = Path.Combine(Path.GetTempPath(), "docs_mapper_" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var database = DatabaseFactory.CreateGateway("Provider=SQLite;Data Source=" + file);
                var context = new SqlContext(false) { MultipleResult = true };

                DynamicDataSet ds = database.Get<DynamicDataSet>("SELECT 1 AS a; SELECT 2 AS b", context, pageSize: 10);

                Assert.Equal(2, ds.Tables.Count);
                Assert.Equal(1, ds.Tables[0].RowCount);
                Assert.Equal(1, ds.Tables[1].RowCount);
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (File.Exists(file))
                    File.Delete(file);
            }
        }
    }
}
