/*
 * Checks that Encryptor.MaskSQL replaces each text span between the encryption start and end
 * markers with a fixed hint, cuts an unclosed span to the end, and leaves unmarked text unchanged.
 */
using SelroLia.DOCs.Common.Encryption;
using Xunit;

namespace SelroLia.DOCs.Tests.Part014
{
    public class EncryptorMaskSqlTests
    {
        [Fact]
        public void LoggedQueryLosesEveryEncryptionPartUpToTheEnd()
        {
            const string hint = " /* Attention. Removed part of the request  with encryption */ ";
            // Two marked spans, one in the select list and one in the WHERE clause, so both must
            // be replaced while the text between them stays.
            var sql = "SELECT " + Encryptor.CryptoSQLStart + "DecryptByKey(k, 'secret1')" + Encryptor.CryptoSQLEnd +
                      " FROM T WHERE X = " + Encryptor.CryptoSQLStart + "'secret2'" + Encryptor.CryptoSQLEnd + " AND Y = 1";

            Assert.Equal("SELECT " + hint + " FROM T WHERE X = " + hint + " AND Y = 1", Encryptor.MaskSQL(sql));

            // An encryption part with no end marker is cut to the end of the text.
            Assert.Equal("SELECT 1," + hint, Encryptor.MaskSQL("SELECT 1," + Encryptor.CryptoSQLStart + "'secret'"));
            Assert.Equal("SELECT 1", Encryptor.MaskSQL("SELECT 1"));
        }
    }
}
