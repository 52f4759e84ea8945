using System.Windows.Controls;
using DevExpress.Xpf.Docking;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;

namespace SelroLia.DOCs.Server.ServerProfiler.UI.Controls
{
	/// <summary>
	/// A profiler tab whose data is read when the tab is first shown.
	/// </summary>
	public abstract class DocumentPanelControl : UserControl
	{
		public string Title { get; set; }

		public bool IsDataInitilalized { get; private set; }

		/// <summary>
		/// Reads the tab's data (the server's, when a profiler is connected) and gives the panel the
		/// view model.
		/// </summary>
		public void Initialize(ServerProfilerService profiler, DocumentPanel panel, string title)
		{
			var viewModel = CreateViewModel(profiler, title ?? panel.Caption?.ToString());
			DataContext = viewModel;
			panel.DataContext = viewModel;
			IsDataInitilalized = true;
		}

		protected abstract ProfilerControlVM CreateViewModel(ServerProfilerService profiler, string title);
	}
}
