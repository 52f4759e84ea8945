namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
	/// <summary>
	/// What a trace pane asks of the profiler window: its tracing state and the refresh of its
	/// commands when the pane's data changes.
	/// </summary>
	public interface IProfilerWindow
	{
		bool IsTracing { get; set; }

		bool ConnectedToServer { get; }

		void UpdateControls();
	}
}
