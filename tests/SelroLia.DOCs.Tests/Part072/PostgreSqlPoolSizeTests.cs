using System;
using Npgsql;
using SelroLia.DOCs.SqlMapper.Databases;
using Xunit;

namespace SelroLia.DOCs.Tests.Part072
{
    /// <summary>
    /// A connection string that sets only a maximum pool size below 100 still connects.
    /// </summary>
    public class PostgreSqlPoolSizeTests
    {
        [Fact]
        public void PostgreSqlConnectsWithSmallMaximumPoolSize()
        {
            var database = DatabaseFactory.CreateGateway(
                "Provider=PostgreSql;ServerName=127.0.0.1:5432;UserName=postgres;Password=postgres;DatabaseName=postgres;Maximum Pool Size=20");
            try
            {
                Assert.Equal(1, database.Get<int>("SELECT 1"));
            }
            finally
            {
                NpgsqlConnection.ClearAllPools();
            }
        }
    }
}
