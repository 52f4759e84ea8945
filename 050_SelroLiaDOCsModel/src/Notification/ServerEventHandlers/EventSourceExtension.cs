/*
 * Maps an event source to its localized display text; Reference, Folder and Object get their own
 * texts, and every other value falls back to the undefined-source text.
 */
using System;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Resources.Strings;

namespace SelroLia.DOCs.Model.Notification.ServerEventHandlers
{
    public static class EventSourceExtension
    {
        public static string GetText( this EventSource type )
        {
            switch ( type )
            {
                case EventSource.Reference:
                    return Texts.ReferenceEventSourceText;
                case EventSource.Folder:
                    return Texts.FolderEventSourceText;
                case EventSource.Object:
                    return Texts.ObjectEventSourceText;
                // Also catches values cast from integers outside the declared members.
                default:
                    return Texts.UndefinedEventSourceText;
            }
        }
    }
}
