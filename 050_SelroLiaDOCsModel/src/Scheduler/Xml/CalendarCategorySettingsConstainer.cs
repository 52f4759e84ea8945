/*
 * Two calendar category settings containers that differ only in the sharing scope they report;
 * each passes its connection and user context unchanged to the shared base constructor.
 */
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.Scheduler.Xml
{
    internal class CalendarPrivateCategorySettingsContainer : CalendarCategorySettingsContainer
    {
        public CalendarPrivateCategorySettingsContainer(ServerConnection connection, string userContext = "") : base(connection, userContext)
        { }

        /// <summary>
        /// Scopes these category settings to the current user, unlike the public container below.
        /// </summary>
        public override SettingsSharingType SharingType => SettingsSharingType.CurrentUserOnly;
    }

    internal class CalendarPublicCategorySettingsContainer : CalendarCategorySettingsContainer
    {
        public CalendarPublicCategorySettingsContainer(ServerConnection connection, string userContext = "") : base(connection, userContext)
        { }

        /// <summary>
        /// Reports the all-users scope, so the same base class also holds shared category settings.
        /// </summary>
        public override SettingsSharingType SharingType => SettingsSharingType.AllUsersOnly;
    }
}
