/*
 * Carries the setup output and setup configuration into the constructor of the diagnostics
 * service.
 */
using SelroLia.DOCs.ServerSetup.Configuration;

namespace SelroLia.DOCs.ServerSetup.Actions.Diagnostics
{
	public sealed class DiagnosticsServiceParams
	{
		public ISetupOutput Output { get; set; }
		
		public SetupConfiguration SetupConfiguration { get; set; }
	}
}
