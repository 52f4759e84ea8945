/*
 * Single shared filter for the web service log that adds twelve field names to the inherited
 * _fields collection. HostId is not among them; WebServiceHostDataLogFilter handles it separately.
 */
using System;

using SelroLia.DOCs.Data;
using SelroLia.DOCs.Data.Logging;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    /// <summary>
    /// Представляет фильтр для поиска по журналу веб-сервисов.
	/// </summary>
    internal sealed class WebServiceLogFilter : CommonDataLogFilter
    {
        private WebServiceLogFilter()
        {
            _fields.Add("PK");
            _fields.Add("EventTime");
            _fields.Add("WebServiceGuid");
            _fields.Add("ServiceContract");
            _fields.Add("OperationName");
            _fields.Add("UserId");
            _fields.Add("ClientViewId");
            _fields.Add("ExecutionPlace");
            _fields.Add("ProtocolType");
            _fields.Add("Uri");
            _fields.Add("Request");
            _fields.Add("Response");
        }

        /// <summary>
        /// The only instance, since the constructor is private; WebServiceLogReader lists it second
        /// of three filters.
        /// </summary>
        public static readonly WebServiceLogFilter Instance = new WebServiceLogFilter();
    }
}
