using System;
using System.Reflection;

namespace SelroLia.DOCs.Common
{
    /// <summary>
    /// The user-facing text of an enum value: the text its ResourceDescription attribute names,
    /// or the member's name when the member has none.
    /// </summary>
    public static class EnumDescriptionConverter
    {
        public static string GetEnumDescription( Enum value )
        {
            if ( value == null )
                return string.Empty;

            var name = value.ToString();
            var field = value.GetType().GetField( name, BindingFlags.Public | BindingFlags.Static );
            var attribute = field?.GetCustomAttribute<ResourceDescriptionAttribute>( false );

            return attribute?.Description ?? name;
        }
    }
}
