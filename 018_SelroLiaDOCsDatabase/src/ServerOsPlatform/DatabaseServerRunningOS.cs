/*
 * Operating systems for a database server; Unknown is 0, the default.
 */
namespace SelroLia.DOCs.Database.ServerOsPlatform
{
	public enum DatabaseServerRunningOS
	{
		Unknown,
		Windows,
		Linux,
		MacOs,
		Solaris,
		OpenVMS,
		Aix,
	}
}
