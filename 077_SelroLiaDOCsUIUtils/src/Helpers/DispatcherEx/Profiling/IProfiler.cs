namespace SelroLia.DOCs.UI.Utils.Helpers.DispatcherEx.Profiling
{
    /// <summary>
    /// What DispatcherHelper tells of the dispatcher's profiling.
    /// </summary>
    public interface IDispatcherProfilingControl
    {
        /// <summary>
        /// Whether the dispatcher records profiling events.
        /// </summary>
        bool IsSupportProfiling { get; }
    }

    /// <summary>
    /// The dispatcher's profiler: Save hands the call tree to the options' save action, Reset
    /// starts anew.
    /// </summary>
    public interface IProfiler : IDispatcherProfilingControl
    {
        void Save();

        void Reset();
    }
}
