/*
 * Defines the macro-run log filter as a singleton whose private constructor adds the common event
 * fields plus MacroName and MacroId to the inherited _fields list.
 */
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.Logging
{
    internal class MacroRunLogFilter : CommonDataLogFilter
    {
        private MacroRunLogFilter()
        {
            _fields.Add("PK");
            _fields.Add("EventType");
            _fields.Add("EventTime");
            _fields.Add("HostId");
            _fields.Add("UserId");
            _fields.Add("MacroName");
            _fields.Add("MacroId");
        }

        public static readonly MacroRunLogFilter Instance = new MacroRunLogFilter();
    }
}
