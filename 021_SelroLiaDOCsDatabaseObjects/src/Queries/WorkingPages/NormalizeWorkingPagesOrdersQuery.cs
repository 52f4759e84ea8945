/*
 * Renumbers the Order of one user's working pages of one page type into consecutive numbers from
 * 1, keeping their current order and breaking ties by Name. The constructor fixes the user and
 * page type, and each Get…Text method writes the same statement for SQL Server, PostgreSQL or
 * Oracle. For example, pages with Order 5, 5 and 9 named B, A and C become A=1, B=2 and C=3.
 */
using System.Text;

using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Queries.WorkingPages
{
    internal class NormalizeWorkingPagesOrdersQuery : Query
    {
        /// <summary>
        /// Both values are written into the SQL text as numbers, not passed as parameters.
        /// </summary>
        private readonly int _userId;
        private readonly int _pageType;

        public NormalizeWorkingPagesOrdersQuery(DatabaseGateway database, int userId, int pageType) : base(database)
        {
            _userId = userId;
            _pageType = pageType;
        }

        public override string ShortDescription => $"NORMALIZE WORKING PAGES ORDERS (UserID={_userId}; PageType={_pageType})";

        public override void GetSqlText(StringBuilder builder)
        {
            // The inner select numbers only the rows of this user and page type. The join on PK
            // back to the table limits the update to those rows, so other users' pages keep their
            // Order.
            builder.AppendFormat(
                @"UPDATE {0} SET {1} = page.[RowNumber]
                FROM (
	                SELECT {2}, ROW_NUMBER() OVER (ORDER BY {1} ASC, {3} ASC) AS [RowNumber] 
	                FROM {0}
	                WHERE {4} = {5} AND {6} = {7}
                ) AS page
                WHERE {0}.{2} = page.{2}",
                Table(SystemTables.WorkingPages),
                Field(Fields.WorkingPages.Order),
                Field(Fields.WorkingPages.PK),
                Field(Fields.WorkingPages.Name),
                Field(Fields.WorkingPages.UserID),
                _userId,
                Field(Fields.WorkingPages.PageType),
                _pageType);
        }

        /// <summary>
        /// Same statement as the SQL Server text, without the bracket quoting of the RowNumber
        /// alias.
        /// </summary>
        public override void GetPostgreSqlText(StringBuilder builder)
        {
            builder.AppendFormat(
                @"UPDATE {0} SET {1} = page.RowNumber
                   FROM (SELECT {2}, 
                                ROW_NUMBER() OVER (ORDER BY {1} ASC, {3} ASC) AS RowNumber
                          FROM {0}
                          WHERE {4} = {5} AND {6} = {7}) AS page 
                   WHERE {0}.{2} = page.{2}",
                Table(SystemTables.WorkingPages),
                Field(Fields.WorkingPages.Order),
                Field(Fields.WorkingPages.PK),
                Field(Fields.WorkingPages.Name),
                Field(Fields.WorkingPages.UserID),
                _userId,
                Field(Fields.WorkingPages.PageType),
                _pageType);
        }

        /// <summary>
        /// The outer WHERE repeats the user and page-type filter because the correlated subquery
        /// yields no row for any other page. Without that filter, those pages would have their
        /// Order set to NULL.
        /// </summary>
        public override void GetOracleText(StringBuilder builder)
        {
            // ROWNUM would be assigned before the ORDER BY of its own SELECT, so the numbers come
            // from ROW_NUMBER over the same order.
            builder.AppendFormat(
                @"UPDATE {0} wp SET {1} = (
                    SELECT ""ROWNUMBER"" FROM (SELECT ROW_NUMBER() OVER (ORDER BY {1}, {3}) AS ""ROWNUMBER"", {2} FROM {0} WHERE {4} = {5} AND {6} = {7} ORDER BY {1}, {3}) val 
                    WHERE wp.{2} = val.{2})
                WHERE wp.{4} = {5} AND wp.{6} = {7}",
                Table(SystemTables.WorkingPages),
                Field(Fields.WorkingPages.Order),
                Field(Fields.WorkingPages.PK),
                Field(Fields.WorkingPages.Name),
                Field(Fields.WorkingPages.UserID),
                _userId,
                Field(Fields.WorkingPages.PageType),
                _pageType);
        }
    }
}
