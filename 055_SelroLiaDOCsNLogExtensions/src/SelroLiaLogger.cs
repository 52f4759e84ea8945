/*
 * Wraps a named NLog logger; Enabled checks on every read whether a rule pattern equals the name.
 */
using NLog;

namespace SelroLia.DOCs.NLog.Extensions
{
	public class SelroLiaLogger
	{
		public SelroLiaLogger( string name )
		{
			Name = name;
			Logger = LogManager.GetLogger( name );
		}

		public string Name { get; }
		public Logger Logger { get; }

		public bool Enabled => NLogHelper.RuleExists( Name );
	}
}
