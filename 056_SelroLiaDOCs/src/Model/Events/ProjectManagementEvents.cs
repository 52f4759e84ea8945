/*
 * Holds the one shared event descriptor for mail task state changes, identified by a fixed Guid
 * and a localized caption.
 */
using System;
using SelroLia.DOCs.Model.References.Events;
using SelroLia.DOCs.Resources.ProjectManagement;

namespace SelroLia.DOCs.Model.Events
{
    internal static class ProjectManagementEvents
    {
        public static SpecialReferenceEvent MailTaskStateChangedEvent = new SpecialReferenceEvent(new Guid("2C2CD34A-A872-459E-9F46-687460421AA0"), Texts.ProjectManagementMailTaskChangedEventText);
    }
}
