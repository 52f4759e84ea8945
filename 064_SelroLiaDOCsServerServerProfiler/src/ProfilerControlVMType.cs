namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
	/// <summary>
	/// What a profiler pane shows: the main window, the live or a saved trace, the live or loaded
	/// statistics, the deadlocks.
	/// </summary>
	public enum ProfilerControlVMType
	{
		Unknown = 0,
		MainWindow,
		DynTrace,
		Trace,
		DynStatistics,
		DynStatisticsInfo,
		StatisticsInfo,
		DynDeadlocksInfo,
		DeadlocksInfo
	}
}
