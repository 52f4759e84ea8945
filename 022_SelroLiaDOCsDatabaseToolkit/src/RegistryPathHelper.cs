/*
 * Walks a registry subtree depth-first and collects every key for which the predicate returns
 * true. Each parent comes before its descendants in the result.
 */
using Microsoft.Win32;

using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseToolkit
{
    public static class RegistryPathHelper
    {
        /// <summary>
        /// Matching keys are returned open and the caller must dispose them; keys that do not match
        /// are disposed here. A null parent gives an empty list. Any failure while reading a key or
        /// its subkeys is swallowed, so that branch is skipped and earlier results are kept.
        /// </summary>
        internal static List<RegistryKey> RecursiveEnumKeys(RegistryKey parent, Func<RegistryKey, Boolean> checkFn)
        {
            List<RegistryKey> result = new List<RegistryKey>();

            if (parent == null)
                return result;

            try
            {
                foreach (string keyName in parent.GetSubKeyNames())
                {
                    RegistryKey cur = null;
                    bool disposeKey = true;

                    try
                    {
                        cur = parent.OpenSubKey(keyName);

                        if (checkFn(cur))
                        {
                            result.Add(cur);
                            disposeKey = false;
                        }

                        List<RegistryKey> subKeysRes = cur.SubKeyCount > 0 ? RecursiveEnumKeys(cur, checkFn) : null;
                        if (subKeysRes != null)
                            result.AddRange(subKeysRes);
                    }
                    catch { }
                    finally
                    {
                        if (disposeKey && cur != null)
                            cur.Dispose();
                    }
                }
            }
            catch { }

            return result;
        }
    }
}
