using SelroLia.DOCs.ServerProfiler.Common.Contracts;

namespace SelroLia.DOCs.Server.ServerProfiler.UI.Controls
{
	/// <summary>
	/// The deadlocks tab: the database's deadlocks with their processes and resources.
	/// </summary>
	public partial class DeadlocksControl : DocumentPanelControl
	{
		public DeadlocksControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// With a profiler the deadlocks of the server's statistics are shown.
		/// </summary>
		protected override ProfilerControlVM CreateViewModel(ServerProfilerService profiler, string title)
		{
			var viewModel = new DeadlocksControlVM(title, Dispatcher, profiler, true);
			if (profiler != null)
			{
				if (profiler.ServerStatistics == null)
				{
					profiler.LoadServerStatistics();
				}

				viewModel.Update(profiler.ServerStatistics);
			}

			return viewModel;
		}
	}
}
