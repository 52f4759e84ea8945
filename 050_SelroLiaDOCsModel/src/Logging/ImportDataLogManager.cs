/*
 * Specialises the generic log manager for import-data events. It reports its kind as Import,
 * exposes the server's filter parameters for this log in sync and async forms, and supplies the
 * converter that turns loaded tables into ImportDataLog objects, all over the connection held by
 * the base.
 */
using SelroLia.DOCs.Data.Logging;
using SelroLia.DOCs.Data.Logging.Import;
using SelroLia.DOCs.Model.Internal.Loaders;
using SelroLia.DOCs.Model.Internal.Loaders.Logging;

using System.Threading;
using System.Threading.Tasks;

namespace SelroLia.DOCs.Model.Logging
{
    public sealed class ImportDataLogManager : SpecialLogManager<ImportDataLog>
    {
		internal ImportDataLogManager(ServerConnection connection) : base(connection)
		{
		}

		protected override LogManagerType Type => LogManagerType.Import;

		public ImportDataLogFilterParameters GetImportDataEventFilterParameters() 
	    {
		    // The synchronous call passes a null context, while the async overload passes only the
		    // cancellation token.
		    return Connection.Server.GetImportDataEventFilterParameters(null);
	    }
	    
		public ValueTask<ImportDataLogFilterParameters> GetImportDataEventFilterParametersAsync(CancellationToken token = default) 
	    {
		    return Connection.Server.GetImportDataEventFilterParametersAsync(token);
	    }
		
		/// <summary>
		/// Each call builds a new converter bound to this connection and the given token.
		/// </summary>
		internal override DataTableConverter<ImportDataLog> CreateConverter(CancellationToken token = default)
		{
			return new ImportDataLogConverter(Connection, token);
		}
    }
}
