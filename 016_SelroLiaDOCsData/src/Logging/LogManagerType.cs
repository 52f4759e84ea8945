namespace SelroLia.DOCs.Data.Logging
{
	/// <summary>
	/// Which log a log manager, a log reader/writer or a cleaning request works on. The client
	/// managers, the readers, the writers and the cleaner each name the logs in their own words,
	/// so the later names are aliases that share the value of the first one.
	/// </summary>
	public enum LogManagerType
	{
		Access = 0,
		Accesses = Access,
		AccessesLog = Access,

		Data = 1,

		FilesHistory = 2,
		Files = FilesHistory,

		Process = 3,
		ProcessLog = Process,
		ProcessLogManager = Process,

		Session = 4,
		Sessions = Session,
		SessionsLog = Session,

		Stage = 5,
		Stages = Stage,
		StagesLog = Stage,

		Structure = 6,
		StructureLog = Structure,
		Parameters = Structure,

		Update = 7,
		UpdatesLog = Update,
		UpdaterHistory = Update,

		SoapHistory = 8,
		WebService = SoapHistory,
		WebServicesLog = SoapHistory,

		Deletions = 9,
		CleanLogHistory = Deletions,

		MasterServer = 10,
		MasterServerLog = MasterServer,

		Session2 = 11,
		SyncData = Session2,
		Synchronization = Session2,

		MacroRun = 12,

		Import = 13,
		ImportData = Import
	}
}
