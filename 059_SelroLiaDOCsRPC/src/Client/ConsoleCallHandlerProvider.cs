/*
 * Singleton provider whose only change from the base is the console logger, which makes
 * CallHandlerBuilder return a logging handler for it.
 */
using JetBrains.Annotations;

namespace SelroLia.DOCs.RPC.Client
{
	[PublicAPI]
	public class ConsoleCallHandlerProvider : CallHandlerProvider
	{
		public static CallHandlerProvider Instance { get; } = new ConsoleCallHandlerProvider();

		private ConsoleCallHandlerProvider()
		{
		}

		public override CallHandlerLogger Logger => ConsoleCallHandlerLogger.Instance;
	}
}
