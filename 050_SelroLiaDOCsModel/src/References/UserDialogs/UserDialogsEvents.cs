/*
 * Declares three shared SpecialReferenceEvent instances for custom panels in the user dialogs
 * reference, each pairing a fixed guid with a display name.
 */
using System;

using SelroLia.DOCs.Model.References.Events;

namespace SelroLia.DOCs.Model.References.UserDialogs
{
    public static class UserDialogsEvents
    {
        /// <summary>
        /// Each event is created once when the class is first used, so all code that refers to it
        /// shares the same instance.
        /// </summary>
        public static SpecialReferenceEvent CustomPanelCreatedEvent = new SpecialReferenceEvent(new Guid("2FD0AA63-A518-4E7A-948D-CE82AEE24217"), "Отображение панели");
        public static SpecialReferenceEvent CustomPanelClosedEvent = new SpecialReferenceEvent(new Guid("37FF6702-7B5F-45F4-A74E-89CAB5D5C8C1"), "Скрытие панели");
        /// <summary>
        /// The guid identifies the event, and the string is a human-readable name.
        /// </summary>
        public static SpecialReferenceEvent CustomPanelObjectChangedEvent = new SpecialReferenceEvent(new Guid("B9AE6711-228B-4E3A-A682-C4E0AA3C6E71"), "Изменение объекта панели");
    }
}
