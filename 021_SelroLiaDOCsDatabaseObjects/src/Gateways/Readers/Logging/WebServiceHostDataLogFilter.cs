using SelroLia.DOCs.Database;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    /// <summary>
    /// Представляет фильтр данных о хостах для поиска по журналу веб-сервисов.
	/// </summary>
    internal sealed class WebServiceHostDataLogFilter : CommonDataLogFilter
    {
        /// <summary>
        /// These aliases must match those used by WebServiceLogReader.
        /// </summary>
        private const string _logAlias = "lg";
        private const string _clientViewsAlias = "cv";

        public WebServiceHostDataLogFilter()
        {
        }

        /// <summary>
        /// This filter handles only the "HostId" field.
        /// </summary>
        public override bool IsSuitable(string fieldName, ReaderFieldFilterArgs args)
        {
            return fieldName == "HostId";
        }

        public override bool AddFilterTerms(ReaderFieldFilterArgs args)
        {
            // The join is added only after the base has added the term; if it fails, the query is
            // left unchanged.
            if (!base.AddFilterTerms(args))
            {
                return false;
            }

            SelectQueryBuilder query = args.Query;
            // The inner join leaves out log rows that have no client view, and it is added only
            // once per query, for the first HostId term handled.
            if (query.GetJoinByAlias(_clientViewsAlias) == null)
            {
                query.AddJoin(SystemTables.ClientViews, _clientViewsAlias, JoinType.Inner, false).On.AddTerm(_clientViewsAlias, Fields.ClientViews.s_ClientViewID, "=", _logAlias, Fields.WebServicesLog.ClientViewId);
            }

            return true;
        }

        public static readonly WebServiceHostDataLogFilter Instance = new WebServiceHostDataLogFilter();
    }
}
