using System.Windows.Controls;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;
using SelroLia.DOCs.ServerProfiler.Common.Tracing;

namespace SelroLia.DOCs.Server.ServerProfiler.UI.Controls
{
	/// <summary>
	/// A trace tab: the requests of the live trace (a connected profiler) or of a trace file, their
	/// count, the request rate and the name filters.
	/// </summary>
	public partial class TraceControl : UserControl
	{
		private IProfilerWindow _profilerWindow;

		public TraceControl()
		{
			InitializeComponent();
		}

		public TracingControlVM ViewModel => DataContext as TracingControlVM;

		/// <summary>
		/// Opens the trace database the options name (a new one for a live or temporary trace) and
		/// shows its requests.
		/// </summary>
		public void Initialize(IProfilerWindow profilerWindow, ServerProfilerService profiler, TraceOptions traceOptions, bool isTracingEnabled)
		{
			_profilerWindow = profilerWindow;

			var viewModel = new TracingControlVM(string.Empty, Dispatcher, profiler,
				profiler == null ? ProfilerControlVMType.Trace : ProfilerControlVMType.DynTrace,
				isSystem: profiler != null, isTracingEnabled: isTracingEnabled, isTracing: isTracingEnabled);
			viewModel.DataRequest.Options = traceOptions;
			viewModel.DataRequest.CreateDatabase();
			viewModel.DataRequest.ItemAdded += (_, _) => Dispatcher.BeginInvoke(new System.Action(UpdateControls));

			DataContext = viewModel;
		}

		public void ClearCounters()
		{
			ViewModel.CurrentRequestRate = 0;
			ViewModel.MaxRequestRate = 0;
			UpdateControls();
		}

		public void UpdateControls()
		{
			_countText.Text = ViewModel.DataRequest.CountByFilter + " / " + ViewModel.DataRequest.Count;
			_profilerWindow?.UpdateControls();
		}

		/// <summary>
		/// The filters offer the request and client names the trace holds.
		/// </summary>
		public void InitializeFilters()
		{
			_requestNameFilter.ItemsSource = ViewModel.DataRequest.GetDistinctList(nameof(ServerRequestInfo.RequestName));
			_clientViewNameFilter.ItemsSource = ViewModel.DataRequest.GetDistinctList(nameof(ServerRequestInfo.ClientViewName));
		}
	}
}
