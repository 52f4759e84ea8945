/*
 * Turns an event type, read as a set of flags, into a comma-separated list of localized texts, one
 * for each declared flag it contains.
 */
using System.Linq;

using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerEventHandlers
{
    public static class EventTypeExtension
    {
        public static string GetText( this EventType type )
        {
            // Undefined is left out of the flag scan below, so it gets its own text here instead
            // of an empty join.
            if ( type == EventType.Undefined )
                return GetEventTypeText( type );

            // Each declared value other than Undefined whose bits are all set in type adds its
            // text, in AllValues order; for example, Created|Deleted yields the created and
            // deleted texts.
            var eventTypeText = AdvancedEnumsExtensions.EnumHelper<EventType>.AllValues.
                Where( enumValue => enumValue != EventType.Undefined && type.HasFlag( enumValue ) ).
                Select( enumValue => GetEventTypeText( enumValue ) ).ToArray();
            return string.Join( ", ", eventTypeText );
        }

        private static string GetEventTypeText(EventType type)
        {
            switch ( type )
            {
                case EventType.Changed:
                    return Texts.ChangedEventTypeText;
                case EventType.Created:
                    return Texts.CreatedEventTypeText;
                case EventType.Deleted:
                    return Texts.DeletedEventTypeText;
                case EventType.OnsetDate:
                    return Texts.OnsetDateEventTypeText;
                default:
                    return Texts.UndefinedEventTypeText;
            }
        }
    }
}
