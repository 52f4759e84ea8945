/*
 * Opens a SQLite gateway on a temporary file and checks that its escaping writes short values as
 * plain invariant digits, for a large value (5000) and a small one (7). The file is deleted
 * afterwards.
 */
using System;
using System.IO;
using SelroLia.DOCs.SqlMapper.Databases;
using Xunit;

namespace SelroLia.DOCs.Tests.Part072
{
    /// <summary>
    /// Numbers are written into SQL text as invariant literals, whatever their size.
    /// </summary>
    public class EscapingTests
    {
        [Fact]
        public void SQLiteEscapesShortAboveCacheAsNumberText()
        {
            string file = Path.Combine(Path.GetTempPath(), "docs_mapper_" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                var database = DatabaseFactory.CreateGateway("Provider=SQLite;Data Source=" + file);

                Assert.Equal("5000", database.Escaping.Escape((short)5000));
                Assert.Equal("7", database.Escaping.Escape((short)7));
            }
            finally
            {
                // Collecting and running finalizers lets objects that still hold the SQLite file
                // release it before the file is deleted.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (File.Exists(file))
                    File.Delete(file);
            }
        }
    }
}
