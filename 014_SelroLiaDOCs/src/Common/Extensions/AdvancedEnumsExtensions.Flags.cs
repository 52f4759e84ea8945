using System;

namespace SelroLia.DOCs.Common.Extensions
{
    public static partial class AdvancedEnumsExtensions
    {
        /// <summary>
        /// True when value and flags share at least one set bit.
        /// </summary>
        public static bool HasAnyFlag<T>( this T value, T flags ) where T : struct, Enum
        {
            return ( Convert.ToInt64( value ) & Convert.ToInt64( flags ) ) != 0;
        }
    }
}
