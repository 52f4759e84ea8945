using System;
using SelroLia.DOCs.Database;
using Xunit;

namespace SelroLia.DOCs.Tests.Part018
{
    /// <summary>
    /// The names and literals the PostgreSQL gateway writes into SQL: tables get the default
    /// schema and quoted names, columns are qualified by a quoted table alias, names already
    /// quoted, "*" and constants pass unchanged; strings become N'' literals with doubled quotes,
    /// dates are clamped into the stored range and GUIDs are cast to uuid.
    /// </summary>
    public class PostgreSqlNamingAndEscapingTests
    {
        [Fact]
        public void NamesAreQuotedAndLiteralsEscaped()
        {
            DatabaseGateway database = DatabaseGateway.CreatePostgreSqlGateway("127.0.0.1", "docs", "postgres", "postgres");

            Assert.Equal("dbo.\"Items\"", database.GetTableName("Items"));
            Assert.Equal("dbo.\"Items\" \"i\"", database.GetTableName("Items", "i"));
            Assert.Equal("\"i\".\"Name\"", database.GetFieldName("i", "Name"));
            Assert.Equal("\"i\".\"Name\"", database.GetFieldName("i", "\"Name\""));
            Assert.Equal("*", database.GetFieldName("*"));
            Assert.Equal("1", database.GetFieldName("i", "1"));

            Assert.Equal("N'O''Brien'", PostgreSqlExtensions.Escape("O'Brien").ToString());
            Assert.Equal("'1753-01-01T00:00:00'::timestamp", PostgreSqlExtensions.Escape(new DateTime(1200, 5, 1)).ToString());
            Assert.Equal("'2024-02-29T13:45:00Z'::timestamptz", PostgreSqlExtensions.Escape(new DateTime(2024, 2, 29, 13, 45, 0, DateTimeKind.Utc)).ToString());
            var guid = new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
            Assert.Equal("'0f8fad5b-d9cb-469f-a165-70867728950e'::uuid", PostgreSqlExtensions.Escape(guid).ToString());
            Assert.Equal("true", PostgreSqlExtensions.Escape(true).ToString());
        }
    }
}
