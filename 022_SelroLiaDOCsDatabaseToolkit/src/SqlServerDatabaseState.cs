using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseToolkit
{
	/// <summary>
	/// Values mirror sys.databases.state codes, so members must keep their order; OfflineSecondary
	/// is pinned to 10 to skip the gap.
	/// </summary>
	[DatabasePlatform( DatabaseEngine.MSSQL )]
	public enum SqlServerDatabaseState
	{
		/// <summary>sys.databases.state = 0</summary>
		Online,
		/// <summary>sys.databases.state = 1</summary>
		Restoring,
		/// <summary>sys.databases.state = 2</summary>
		Recovering,
		/// <summary>sys.databases.state = 3</summary>
		RecoveryPending,
		/// <summary>sys.databases.state = 4</summary>
		Suspect,
		/// <summary>sys.databases.state = 5</summary>
		Emergency,
		/// <summary>sys.databases.state = 6</summary>
		Offline,
		/// <summary>sys.databases.state = 7</summary>
		Copying,
		/// <summary>sys.databases.state = 10</summary>
		OfflineSecondary = 10,
	}
}
