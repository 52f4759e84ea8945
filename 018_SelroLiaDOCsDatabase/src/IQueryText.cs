/*
 * Exposes query text in a generic form and in Sql, PostgreSql and Oracle forms, each either
 * returned as a string or appended to a caller's StringBuilder.
 */
using System.Text;

namespace SelroLia.DOCs.Database
{
    /// <summary>
    /// Получение текста запроса для различных СУБД
    /// </summary>
    public interface IQueryText
    {
        string GetQueryText();

        void GetSqlText(StringBuilder builder);

        string GetSqlText();

        void GetPostgreSqlText(StringBuilder builder);

        string GetPostgreSqlText();

        void GetOracleText(StringBuilder builder);

        string GetOracleText();
    }
}
