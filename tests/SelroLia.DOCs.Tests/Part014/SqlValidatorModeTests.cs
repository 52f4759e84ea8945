/*
 * Checks how SqlValidatorsManager fills a template's {n} placeholders. Syntax mode admits plain
 * numbers, Guids and dotted names but rejects a value carrying a quote and a statement separator.
 * None mode inserts values unchecked.
 */
using System;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Server.Common.Validators;
using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
    public class SqlValidatorModeTests
    {
        private const string Swap = "UPDATE T SET A = {0} WHERE ID = {1} AND N = '{2}'";

        [Fact]
        public void SyntaxModeLetsOnlyPlainValuesIntoTheQuery()
        {
            var guid = Guid.NewGuid();
            // Decimal 1.5, a Guid and a dotted name all pass and are inserted as text, as the
            // expected string shows.
            var sql = SqlValidatorsManager.Instance.GetValidatedSql(DatabaseServerType.PostgreSql, Swap, SqlValidatorMode.Syntax, 1.5m, guid, "dbo.T_OBJECTS");

            Assert.Equal($"UPDATE T SET A = 1.5 WHERE ID = {guid} AND N = 'dbo.T_OBJECTS'", sql);
            // The quote and "; DROP" in the third argument make Syntax mode throw
            // ArgumentException.
            Assert.Throws<ArgumentException>(() =>
                SqlValidatorsManager.Instance.GetValidatedSql(DatabaseServerType.PostgreSql, Swap, SqlValidatorMode.Syntax, 1, 2, "x'; DROP TABLE T; --"));
        }

        [Fact]
        public void NoneModePutsArgumentListsInUnchecked()
        {
            // Setup.DropFunction gets the function's argument types as one comma-separated value.
            var sql = SqlValidatorsManager.Instance.GetValidatedSql(DatabaseServerType.PostgreSql, "DROP FUNCTION IF EXISTS {0}({1})", SqlValidatorMode.None, "f_GetUserGroups", "integer,boolean");

            Assert.Equal("DROP FUNCTION IF EXISTS f_GetUserGroups(integer,boolean)", sql);
            // None is the enum's default, so a mode left unset means no checking.
            Assert.Equal(SqlValidatorMode.None, default(SqlValidatorMode));
        }
    }
}
