/*
 * Single shared filter for the sessions log that adds six field names to the inherited _fields
 * collection. The names cover event data, host and user identifiers, and the configuration name.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    /// <summary>
    /// Представляет фильтр для поиска по журналу сессий.
	/// </summary>
    internal sealed class SessionsLogFilter : CommonDataLogFilter
    {
        /// <summary>
        /// The only instance, since the constructor is private.
        /// </summary>
        public static readonly SessionsLogFilter Instance = new SessionsLogFilter();

        private SessionsLogFilter()
        {
			_fields.Add("PK");
			_fields.Add("EventType");
			_fields.Add("EventTime");
			_fields.Add("HostId");
			_fields.Add("UserId");
			_fields.Add("ConfigurationName");
		}
    }
}
