/*
 * Derives an RC2 key and IV from a seed string via MD5. It returns either the configured provider
 * or an encryptor or decryptor built from it. The same seed always yields the same key and IV, so
 * an encryptor and decryptor made from one seed match.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace SelroLia.DOCs.Common.Encryption
{
    public static class RC2CryptoServiceProviderFactory
    {
        public static ICryptoTransform CreateDecryptor(string seedString)
        {
            // The provider is disposed once the transform is created; only the transform is
            // returned to the caller.
            using (var provider = CreateProvider(seedString))
                return provider.CreateDecryptor();
        }

        public static ICryptoTransform CreateEncryptor(string seedString)
        {
            using (var provider = CreateProvider(seedString))
                return provider.CreateEncryptor();
        }

        public static RC2 CreateProvider(string seedString)
        {
            using (var md5CryptoProvider = MD5.Create())
            {
                var hash = md5CryptoProvider.ComputeHash(Encoding.Unicode.GetBytes(seedString));
                // With a 16-byte RC2 key and an 8-byte IV, the key is the whole reversed MD5
                // digest of the UTF-16 seed. The IV is the last 8 reversed bytes reversed back,
                // which equals the first 8 digest bytes in their original order.
                Array.Reverse(hash);

                var provider = RC2.Create();

                var key = new Byte[Math.Min(provider.Key.Length, hash.Length)];
                Array.ConstrainedCopy(hash, 0, key, 0, key.Length);

                var iv = new Byte[Math.Min(provider.IV.Length, hash.Length)];
                Array.ConstrainedCopy(hash, hash.Length - iv.Length, iv, 0, iv.Length);
                Array.Reverse(iv);

                provider.Key = key;
                provider.IV = iv;

                return provider;
            }
        }
    }
}
