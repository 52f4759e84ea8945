/*
 * Extends the drive free space with used space and derives the total on each read; for example,
 * free 500 and used 1500 give a total of 2000.
 */
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseToolkit
{
	[DebuggerDisplay("{Drive}: Free, mb:{FreeSpaceMb}, used, mb: {UsedSpaceMb}, total, mb: {TotalSpaceMb}")]
	public sealed class ServerVolumeInfo : ServerDriveInfo
	{
		public ServerVolumeInfo()
		{
		}

		public ServerVolumeInfo(string drive, long freeMb, long usedMb) : base(drive, freeMb)
		{
			UsedSpaceMb = usedMb;
		}

		public long UsedSpaceMb { get; set; }

		public long TotalSpaceMb => FreeSpaceMb + UsedSpaceMb;
	}
}
