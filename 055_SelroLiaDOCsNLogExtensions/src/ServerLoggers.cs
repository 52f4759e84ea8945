/*
 * Holds one shared wrapper for seven of the names in NLogConstants.Loggers, all created by static
 * initializers before first use. Each wrapper's Enabled is true only while the loaded
 * configuration has a rule whose pattern equals that name, ignoring case, so adding or removing
 * such rules turns these loggers on or off.
 */
using NLog;

namespace SelroLia.DOCs.NLog.Extensions
{
	public static class ServerLoggers
	{
		public static SelroLiaLogger AppServerMethodSessionLogger { get; } = new SelroLiaLogger( NLogConstants.Loggers.AppServerMethodSession );
		public static SelroLiaLogger SqlQueryExecuteLogger { get; } = new SelroLiaLogger( NLogConstants.Loggers.SqlQueryExecute );
		public static SelroLiaLogger xRefHelpersLogger { get; } = new SelroLiaLogger( NLogConstants.Loggers.xRefHelper );
		public static SelroLiaLogger SqlSlowQueriesLogger { get; } = new SelroLiaLogger( NLogConstants.Loggers.SqlSlowQueries );
		public static SelroLiaLogger OneProblemSolutionLogger { get; } = new SelroLiaLogger( NLogConstants.Loggers.OneProblemSolutionLogger );
		public static SelroLiaLogger SystemEventLogger { get; } = new SelroLiaLogger( NLogConstants.Loggers.SystemEventLogger );
		public static SelroLiaLogger ApplicationsEventLogger { get; } = new SelroLiaLogger( NLogConstants.Loggers.ApplicationsEventLogger );
	}
}
