/*
 * Reads the LocalizedDescriptionAttribute on an enum member through reflection and returns its
 * already-localized text, or an empty string when the member carries none.
 */
using System;
using System.ComponentModel;

using SelroLia.DOCs.Common.Extensions;

namespace SelroLia.DOCs.ServerResources.Attributes
{
    public static class AttributeExtension
    {
        public static string GetLocalizedDescription(this Enum value)
        {
            // Only the first non-inherited attribute on the field is used.
            LocalizedDescriptionAttribute[] attributes = value.GetType().GetField(value.EnumToString()).GetCustomAttributes(typeof(LocalizedDescriptionAttribute), false) as LocalizedDescriptionAttribute[];
            if (attributes == null || attributes.Length == 0)
            {
                return string.Empty;
            }
            return attributes[0].Description;
        }
    }
}
