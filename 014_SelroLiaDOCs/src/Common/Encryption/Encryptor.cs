/*
 * Groups hashing helpers and related constants. Passwords and Guids are turned into text by
 * repeated SHA-256 with a clamped round count and Base64 output, and key names are built from a
 * certificate Guid's hash. MaskSQL hands SQL to a helper with fixed marker comments. MD5HashString
 * wraps an MD5 hex string, and comparisons with plain strings hash the string first.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SelroLia.DOCs.Common.Encryption
{
    public static class Encryptor
    {
        public const string DefaultKey = "password";
        public const string DefaultSeparator = "<<<###:###>>>";
        public const string DefaultEncryptedValue = "***";

        public const int EncryptedFieldLength = 8000;


        public const string FloatIntermediateType = "DECIMAL(38,17)";
        public const string DefaultFieldType = "NVARCHAR(MAX)";

        public static readonly TimeSpan CertificateItemLifeTime = TimeSpan.FromHours(4);

        public static string GetPrimaryHash(string password) => GetPasswordHash(password, 3);

        /// <summary>
        /// Clamps rounds to 1..16 and feeds each digest back in as the next input, so 3 rounds
        /// compute SHA256(SHA256(SHA256(input))). The result is always 32 bytes.
        /// </summary>
        public static Byte[] GetPasswordHash(Byte[] passwordHashBytes, int times4hash = 3)
        {
            if (times4hash < 1) times4hash = 1;
            else if (times4hash > 16) times4hash = 16;
            using (var sha256 = SHA256.Create())
                while (times4hash > 0)
                {
                    passwordHashBytes = sha256.ComputeHash(passwordHashBytes);
                    times4hash--;
                }

            return passwordHashBytes;
        }

        public static string GetPasswordHash(string passwordHash, int times4hash = 3)
        {
            // Hashes the UTF-16 little-endian bytes of the text with the same clamped, repeated
            // SHA-256 as the byte overload, then returns Base64.
            var passwordHashBytes = Encoding.Unicode.GetBytes(passwordHash);

            if (times4hash < 1) times4hash = 1;
            else if (times4hash > 16) times4hash = 16;
            using (var sha256 = SHA256.Create())
                while (times4hash > 0)
                {
                    passwordHashBytes = sha256.ComputeHash(passwordHashBytes);
                    times4hash--;
                }

            return GetPasswordAsString(passwordHashBytes);
        }

        public static string GetPasswordAsString(Byte[] passwordHashBytes)
        {
            if (passwordHashBytes == null || passwordHashBytes.Length == 0)
                return string.Empty;

            return Convert.ToBase64String(passwordHashBytes, Base64FormattingOptions.None);
        }

        public static string GetKeyName(Guid certificateGuid, bool isAsymmetricKey = false)
        {
            // Asymmetric keys take 9 rounds and symmetric ones 5, so one Guid gives different
            // hashes for the two kinds.
            var hash = GetPasswordHash(certificateGuid.ToString().ToLowerInvariant(), isAsymmetricKey ? 9 : 5);
            // Removes '+', '/' and '=', the only non-alphanumeric characters Base64 emits, so the
            // 44-character digest text loses its '=' pad and keeps only letters and digits.
            hash = hash.Replace("=", "")
                .Replace("!", "")
                .Replace("-", "")
                .Replace("_", "")
                .Replace("*", "")
                .Replace("[", "")
                .Replace("]", "")
                .Replace("+", "")
                .Replace("-", "")
                .Replace("/", "")
                .Replace(@"\", "");
            return $"docs_{(isAsymmetricKey ? "a" : "")}symm_key_{hash}";
        }

        #region CryptoSQL
        /// <summary>
        /// MaskSQL passes these exact strings, padding spaces included, as the delimiters, so
        /// wrapped SQL must use them verbatim.
        /// </summary>
        public const string CryptoSQLStart = @"/* CryptoSQL start */   ";
        public const string CryptoSQLEnd = @"   /* CryptoSQL end */";

        public static string MaskSQL(string sql) => StringsHelper.RemoveSubstringsAndInsertHint(sql, CryptoSQLStart, CryptoSQLEnd, @" /* Attention. Removed part of the request  with encryption */ ");
        #endregion

    }


    public class MD5HashString
    {
        public static readonly string EmptyStringHash = Encrypt(String.Empty);

        private readonly string _string;

        public MD5HashString(string str) : this(str, true) { }

        public MD5HashString(string str, bool encrypt)
        {
            if (str == null)
                throw new ArgumentNullException(nameof(str));

            // With encrypt false the text is stored as given, for values that are already hashes.
            _string = encrypt ? Encrypt(str) : str;
        }

        /// <summary>
        /// A string argument is hashed through the implicit conversion first. So Equals("abc") is
        /// true only when the stored value is the MD5 hex of "abc", and any other type is unequal.
        /// </summary>
        public override bool Equals(Object obj) => (obj is string || obj is MD5HashString) && (_string == (obj is string s ? (MD5HashString)s : (MD5HashString)obj)._string);
        public override int GetHashCode() => _string.GetHashCode();
        public override string ToString() => _string;

        public static implicit operator string(MD5HashString md5Hash)
        {
            if (md5Hash is null)
                return null;

            return md5Hash._string;
        }

        public static implicit operator MD5HashString(string str)
        {
            if (str != null)
                return new MD5HashString(str);

            return null;
        }

        /// <summary>
        /// object.Equals treats two nulls as equal and one null as unequal before calling Equals.
        /// </summary>
        public static bool operator ==(MD5HashString md5Hash1, MD5HashString md5Hash2) => object.Equals(md5Hash1, md5Hash2);
        public static bool operator !=(MD5HashString md5Hash1, MD5HashString md5Hash2) => !(md5Hash1 == md5Hash2);


        public static string Encrypt(string str)
        {
            if (str == null)
                throw new ArgumentNullException(nameof(str));

            using (var md5 = MD5.Create())
            {
                // Encoding.Default differs by runtime: UTF-8 on .NET Core and the ANSI code page
                // on .NET Framework. Non-ASCII input can therefore hash differently between them.
                // The 16 digest bytes become 32 lowercase hex characters.
                var hashBytes = md5.ComputeHash(Encoding.Default.GetBytes(str));
                var stb = new StringBuilder(32);
                for (var i = 0; i < hashBytes.Length; i++)
                    stb.Append(hashBytes[i].ToString("x2"));

                return stb.ToString();
            }
        }
    }
}
