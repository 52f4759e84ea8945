/*
 * Turns method names given as text into the asymmetric and symmetric encryption enums. Blank text,
 * or text matching no enum name, falls back to RSA_2048 or AES_256.
 */
using System;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.Common.Encryption
{
    public static class EncryptionMethodsHelper
    {
        public static AsymmEncryptionMethod GetAsymmEncryptionMethod(string method)
        {
            if (string.IsNullOrWhiteSpace(method))
                return AsymmEncryptionMethod.RSA_2048;

            // The asymmetric name is trimmed and upper-cased first, so " rsa_2048 " matches
            // RSA_2048.
            method = method.Trim().ToUpperInvariant();
            foreach (var fieldName in AdvancedEnumsExtensions.EnumHelper<AsymmEncryptionMethod>.AllNames)
                if (fieldName == method)
                    return (AsymmEncryptionMethod)Enum.Parse(typeof(AsymmEncryptionMethod), fieldName);

            return AsymmEncryptionMethod.RSA_2048;
        }

        public static SymmEncryptionMethod GetSymmEncryptionMethod(string method)
        {
            if (string.IsNullOrWhiteSpace(method))
                return SymmEncryptionMethod.AES_256;

            // Unlike the asymmetric parser, the symmetric name is compared exactly, with no
            // trimming or case change.
            foreach (var fieldName in AdvancedEnumsExtensions.EnumHelper<SymmEncryptionMethod>.AllNames)
                if (fieldName == method)
                    return (SymmEncryptionMethod)Enum.Parse(typeof(SymmEncryptionMethod), fieldName);

            return SymmEncryptionMethod.AES_256;
        }
    }
}
