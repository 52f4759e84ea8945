/*
 * Wraps a string as its lowercase hex MD5 digest and compares wrappers by that digest text. The
 * one-argument constructor hashes its input, while passing false stores an already-hashed value
 * unchanged. Implicit conversions let strings and wrappers mix: a string converted in is hashed,
 * and a wrapper converted out yields its stored text.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SelroLia.PdmFramework.Login
{
    public class MD5HashString
    {
        private string _string;

        public static readonly string EmptyStringHash = Encrypt(string.Empty);

        public MD5HashString(string str)
            : this(str, true)
        {
        }

        public MD5HashString(string str, bool encrypt)
        {
            if (str == null)
                throw new ArgumentNullException("str");

            _string = encrypt ? Encrypt(str) : str;
        }

        public override bool Equals(object obj)
        {
            // A string argument goes through the implicit conversion and is hashed first, so "abc"
            // equals new MD5HashString("abc"), but the digest text itself does not.
            if (obj is string || obj is MD5HashString)
                return _string == (obj is string ? ((MD5HashString)(string)obj)._string : ((MD5HashString)obj)._string);

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return _string.GetHashCode();
        }

        public override string ToString()
        {
            return _string;
        }

        public static implicit operator string(MD5HashString md5Hash) => md5Hash == null ? null : md5Hash._string;

        public static implicit operator MD5HashString(string str) => str == null ? null : new MD5HashString(str);

        public static bool operator ==(MD5HashString md5Hash1, MD5HashString md5Hash2)
        {
            // object.Equals treats two nulls as equal and one null as unequal, and otherwise calls
            // the Equals override.
            return object.Equals(md5Hash1, md5Hash2);
        }

        public static bool operator !=(MD5HashString md5Hash1, MD5HashString md5Hash2)
        {
            return !(md5Hash1 == md5Hash2);
        }

        public static string Encrypt(string str)
        {
            if (str == null)
                throw new ArgumentNullException("str");

            MD5CryptoServiceProvider md5Provider = new MD5CryptoServiceProvider();

            // Encoding.Default follows the machine's code page, so non-ASCII input can hash
            // differently on different systems.
            byte[] bytes = md5Provider.ComputeHash(Encoding.Default.GetBytes(str));

            StringBuilder stringBuilder = new StringBuilder(32);
            // The 16 digest bytes, at two hex characters each, fill the 32-character capacity.
            for (int i = 0; i < bytes.Length; i++)
                stringBuilder.Append(bytes[i].ToString("x2"));

            return stringBuilder.ToString();
        }
    }
}
