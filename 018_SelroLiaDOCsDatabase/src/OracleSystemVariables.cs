/*
 * Carries the Oracle server version string, which starts out empty.
 */
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Database
{
	public sealed class OracleSystemVariables : SystemVariables
	{
		public string ServerVersion { get; set; } = string.Empty;
	}
}
