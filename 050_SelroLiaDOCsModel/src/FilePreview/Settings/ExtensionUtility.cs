/*
 * Validates, parses and formats file extensions kept as a semicolon-separated string. Verify
 * rejects any extension that contains a separator, wildcard, dot, space or invalid path character.
 * The two parsing methods use it to turn text into a lower-case, duplicate-free array, and the two
 * formatting methods turn an array back into text; both report through allCorrect whether anything
 * was dropped. Compare matches two extensions without regard to case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
namespace SelroLia.DOCs.Model.FilePreview.Settings
{
    public static class ExtensionUtility
    {
        /// <summary>
        /// Expects a bare extension without the leading dot, since '.' is rejected; an empty string
        /// has no characters to check and passes.
        /// </summary>
        public static bool Verify(string ext)
        {
            if (ext is null)
            {
                throw new ArgumentNullException(nameof(ext));
            }

            foreach (var ch in ext)
            {
                switch (ch)
                {
                    case ' ':
                    case '\\':
                    case '/':
                    case ':':
                    case '*':
                    case '?':
                    case '\"':
                    case '<':
                    case '>':
                    case '.':
                    case '|':
                        return false;
                    default:
                        if (Path.GetInvalidPathChars().Contains(ch))
                        {
                            return false;
                        }
                        break;
                }
            }

            return true;
        }

        public static string[] ExtractExtensionsFromString(string exts)
        {
            return ExtractExtensionsFromString(exts, out _);
        }

        /// <summary>
        /// A null exts throws from Split. Example: "TXT; doc;;txt" splits into "TXT", " doc", "",
        /// "txt"; the empty piece is skipped, the others trim and lower to "txt", "doc", "txt", and
        /// the repeat is dropped, giving ["txt","doc"] with allCorrect still true.
        /// </summary>
        public static string[] ExtractExtensionsFromString(string exts, out bool allCorrect)
        {
            allCorrect = true;
            var extsWithSpaces = exts.Split(';');
            var extsList = new List<string>(exts.Length);
            foreach (var item in extsWithSpaces)
            {
                if (string.IsNullOrEmpty(item))
                {
                    continue;
                }

                // A piece that is exactly one space is kept as it is and never goes through
                // Verify, which would reject it.
                if (1 == item.Length && item[0] == ' ')
                {
                    if (false == extsList.Contains(item))
                    {
                        extsList.Add(item);
                    }
                }
                else
                {
                    var trimmedItem = item.Trim(' ');
                    var res = Verify(trimmedItem);
                    if (res)
                    {
                        if (false == extsList.Contains(trimmedItem.ToLower()))
                        {
                            extsList.Add(trimmedItem.ToLower());
                        }
                    }
                    else
                    {
                        allCorrect = false;
                    }
                }
            }

            return extsList.ToArray();
        }

        public static string ConcatExtensionsToString(string[] exts)
        {
            return ConcatExtensionsToString(exts, out _);
        }

        /// <summary>
        /// Unlike extraction, this does not remove duplicates. Example: ["Doc","a.b","pdf"] gives
        /// "doc; pdf;" with allCorrect false; the final Trim removes only the trailing space, so
        /// the last semicolon stays.
        /// </summary>
        public static string ConcatExtensionsToString(string[] exts, out bool allCorrect)
        {
            allCorrect = true;
            var sb = new StringBuilder();
            foreach (var ext in exts)
            {
                if (Verify(ext))
                {
                    sb.Append($"{ext.ToLower()}; ");
                }
                else
                {
                    allCorrect = false;
                }
            }

            return sb.ToString().Trim();
        }

        public static bool Compare(string ext1, string ext2)
        {
            // The three-argument string.Compare ignores case under the current culture; two nulls
            // compare equal.
            return string.Compare(ext1, ext2, true) == 0;
        }
    }
}
