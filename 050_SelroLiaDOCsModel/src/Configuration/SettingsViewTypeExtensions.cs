/*
 * Maps SettingsViewType and SettingsViewAccessType values to their localized display strings from
 * the Texts resources. Each GetName method is a switch with one case per handled value. Any other
 * value, such as an integer cast to the enum, throws NotSupportedException carrying the value's
 * EnumToString text.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Configuration
{
    public static class SettingsViewTypeExtensions
    {
        public static string GetName( this SettingsViewType type )
        {
            switch ( type )
            {
                case SettingsViewType.Private: return Texts.SettingsViewTypePrivate;
                case SettingsViewType.Shared: return Texts.SettingsViewTypeShared;
                case SettingsViewType.Default: return Texts.SettingsViewTypeDefault;
                default: throw new NotSupportedException( type.EnumToString() );
            }
        }
    }

    public static class SettingsViewAccessTypeExtensions
    {
        public static string GetName( this SettingsViewAccessType type )
        {
            switch ( type )
            {
                case SettingsViewAccessType.DeniedForUsers: return Texts.DeniedForUsers;
                case SettingsViewAccessType.AllowedOnlyForUsers: return Texts.AllowedOnlyForUsers;
                default: throw new NotSupportedException( type.EnumToString() );
            }
        }
    }
}
