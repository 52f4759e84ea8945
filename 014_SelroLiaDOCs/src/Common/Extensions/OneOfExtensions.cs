using System.Collections.Generic;

namespace SelroLia.DOCs.Common.Extensions
{
    public static class OneOfExtensions
    {
        /// <summary>
        /// True when value equals one of values (by the type's default equality).
        /// </summary>
        public static bool OneOf<T>( this T value, params T[] values )
        {
            if ( values == null )
                return false;

            var comparer = EqualityComparer<T>.Default;
            foreach ( var item in values )
            {
                if ( comparer.Equals( value, item ) )
                    return true;
            }

            return false;
        }
    }
}
