/*
 * Specialises the generic log manager for macro run events. It reports the MacroRun kind, lets
 * this assembly write a run event to the server, exposes filter parameters in sync and async
 * forms, and builds the converter that turns table rows into MacroRunLog objects.
 */
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.MacroRunLog;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Internal.Loaders.Logging;

using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.Logging
{
    public sealed class MacroRunLogManager : SpecialLogManager<MacroRunLog>
    {
		internal MacroRunLogManager(ServerConnection connection) : base(connection)
		{
		}

		protected override LogManagerType Type => LogManagerType.MacroRun;

		/// <summary>
		/// Internal, so only this assembly can write run events; the server call gets a null
		/// context.
		/// </summary>
		internal void LogRunEvent(MacroRunLogEventObject eventObject)
		{
			Connection.Server.MacroRunLogEvent(eventObject, null);
		}

		public MacroRunLogFilterParameters GetMacroRunEventFilterParameters() 
	    {
		    return Connection.Server.GetMacroRunEventFilterParameters(null);
	    }
	    
		public ValueTask<MacroRunLogFilterParameters> GetMacroRunEventFilterParametersAsync(CancellationToken token = default) 
	    {
		    return Connection.Server.GetMacroRunEventFilterParametersAsync(token);
	    }
		
		internal override DataTableConverter<MacroRunLog> CreateConverter(CancellationToken token = default)
		{
			return new MacroRunLogConverter(Connection, token);
		}
    }
}
