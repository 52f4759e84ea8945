/*
 * Builds parameter names by joining a prefix with a number. Every name from 1 to CacheSize is
 * built once in the constructor, so later lookups need no string building. Subclasses may change
 * how a name appears in the query text.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SelroLia.DOCs.SqlMapper.Parameters
{
    internal class ParameterNaming
    {
        /// <summary>
        /// Highest parameter number that has a name; GetName covers only 1 through this value.
        /// </summary>
        private const int CacheSize = 2090;

        private readonly Dictionary<int, string> _names;

        public ParameterNaming(string prefix)
        {
            // A null prefix, an empty prefix or a prefix containing a space all throw
            // ArgumentNullException.
            if (string.IsNullOrEmpty(prefix) || prefix.IndexOf(' ') > -1)
            {
                throw new ArgumentNullException(nameof(prefix));
            }
            _names = new Dictionary<int, string>(CacheSize);
            for (int i = 1; i <= CacheSize; i++)
            {
                _names[i] = prefix + i.ToString();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetName(int number)
        {
            return _names[number];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public virtual string GetNameForQuery(string name)
        {
            return name;
        }
    }
}
