/*
 * Base for settings containers that store a CalendarCategoryCollection. Its Interface key joins
 * SharingType and the user context, so containers that differ in either one use different keys.
 */
using SelroLia.DOCs.Model.Configuration;

namespace SelroLia.DOCs.Model.Scheduler.Xml
{
	internal abstract class CalendarCategorySettingsContainer : SettingsContainer<CalendarCategoryCollection>
	{
		private readonly int _parameterGroupId;
		private readonly string _userContext;
		private readonly ServerConnection _connection;

		protected CalendarCategorySettingsContainer(ServerConnection connection, string userContext)
		{
			_connection = connection;
			_userContext = userContext;
			// The parameter group id is fixed at 0 for every calendar container.
			_parameterGroupId = 0;
		}

		public override ServerConnection Connection => _connection;
		/// <summary>
		/// With an empty user context, the key is "CalendarCategories_" followed by the SharingType
		/// text.
		/// </summary>
		public override string Interface => $"CalendarCategories_{SharingType}{_userContext}";
		public override int ParameterGroupId => _parameterGroupId;
		public override bool SupportsViews => false;
	}
}
