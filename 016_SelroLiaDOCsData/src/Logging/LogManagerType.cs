namespace SelroLia.DOCs.Data.Logging
{
	/// <summary>
	/// Which log a log manager, a log reader/writer or a cleaning request works on.
	/// </summary>
	public enum LogManagerType
	{
		Access = 0,
		Data = 1,
		FilesHistory = 2,
		Process = 3,
		Session = 4,
		Stage = 5,
		Structure = 6,
		Update = 7,
		SoapHistory = 8,
		Deletions = 9,
		MasterServer = 10,
		Synchronization = 11,
		MacroRun = 12,
		Import = 13
	}
}
