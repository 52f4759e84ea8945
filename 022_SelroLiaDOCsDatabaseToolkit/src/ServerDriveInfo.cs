/*
 * Pairs a drive name with its free space in megabytes, which the debugger shows as the drive and
 * the free amount.
 */
using System.Diagnostics;

namespace SelroLia.DOCs.DatabaseToolkit
{
	[DebuggerDisplay("{Drive}: Free, mb:{FreeSpaceMb}")]
	public class ServerDriveInfo
	{
        public string Drive { get; set; }

        public long FreeSpaceMb { get; set; }

		public ServerDriveInfo()
		{
		}

		public ServerDriveInfo(string drive, long freeMb)
		{
			Drive = drive;
			FreeSpaceMb = freeMb;
		}
    }
}
