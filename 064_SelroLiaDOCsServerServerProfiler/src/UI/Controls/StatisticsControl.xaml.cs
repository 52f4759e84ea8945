using SelroLia.DOCs.ServerProfiler.Common.Contracts;

namespace SelroLia.DOCs.Server.ServerProfiler.UI.Controls
{
	/// <summary>
	/// The statistics tab: the databases with their tables and indexes, read and write counts.
	/// </summary>
	public partial class StatisticsControl : DocumentPanelControl
	{
		public StatisticsControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// With a profiler the server's statistics are read and shown at once.
		/// </summary>
		protected override ProfilerControlVM CreateViewModel(ServerProfilerService profiler, string title)
		{
			var viewModel = new StatisticsControlVM(title, Dispatcher, profiler, profiler == null ? ProfilerControlVMType.StatisticsInfo : ProfilerControlVMType.DynStatistics, true);
			if (profiler != null)
			{
				profiler.LoadServerStatistics();
				viewModel.AddStatistics(profiler.ServerStatistics, false);
			}

			return viewModel;
		}
	}
}
