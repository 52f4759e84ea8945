/*
 * Hosts the profiler's docked tabs: a live trace tab, a statistics tab, a deadlocks tab, and extra
 * tabs for trace files the user opens. Initialize builds the window's view model and those three
 * system tabs, and a null profiler puts the window in file-only mode. CurrentTabViewModel tracks
 * the active tab; menu handlers read it to decide what to save or clear, and each of them calls
 * UpdateControls to recompute button state. Opening and saving trace files goes through
 * GetTraceActionMethod, which picks a handler by file extension. ExecuteBackgroundAction then runs
 * that handler, showing taskbar progress and reporting any failure in a message box.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Shell;
using DevExpress.Xpf.Core;
using DevExpress.Xpf.Docking;
using DevExpress.Xpf.Docking.Base;
using Microsoft.Win32;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Helpers;
using SelroLia.DOCs.DatabaseToolkit;
using SelroLia.DOCs.ServerProfiler.Common;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;
using SelroLia.DOCs.ServerProfiler.Common.Converters;
using SelroLia.DOCs.ServerProfiler.Common.Tracing;
using SelroLia.DOCs.Server.ServerProfiler.UI.Controls;
using Logger = SelroLia.DOCs.ServerProfiler.Common.Logger;
using Resources = SelroLia.DOCs.Server.ServerProfiler.Properties.Resources;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
	/// <summary>
	/// Логика взаимодействия для ProfilerWindow.xaml
	/// </summary>
	public partial class ProfilerWindow : DXWindow, IProfilerWindow
	{
		const string _traceFileNameDateTimeFormat = "yyyy-MM-dd HH-mm-ss";
		const string _fileExtZip = ".zip";
		public ProfilerWindow() : this(null)
		{
		}

		/// <summary>
		///  Конструктор профилировщика через ServerProfiler.exe.
		/// </summary>
		public ProfilerWindow(ServerProfilerService profiler)
		{
			_profiler = profiler;
			InitializeComponent();
			Initialize(profiler);
		}


		/// <summary>
		/// Ссылка на профайлер
		/// </summary>
		private readonly ServerProfilerService _profiler;

		/// <summary>
		/// Reads DataContext through Dispatcher.Invoke, so the main view model can be fetched from
		/// any thread.
		/// </summary>
		public ProfilerControlVM ViewModel => Dispatcher.Invoke(() => DataContext as ProfilerControlVM);
		public DocumentPanel DynTraceTab { get; set; }
		public DocumentPanel DynStatistics { get; set; }
		public DocumentPanel DynDeadlocks { get; set; }

		public bool IsTracing
		{
			// Returns false when there is no live trace tab or it has no view model.
			get => TraceTabViewModel?.Processor.IsTracing ?? false;
			set
			{
				// Does nothing without a trace tab, and skips the write when the processor already
				// has the requested state.
				if (TraceTabViewModel == null || TraceTabViewModel.Processor.IsTracing == value)
				{
					return;
				}

				TraceTabViewModel.Processor.IsTracing = value;
			}
		}

		public bool ConnectedToServer { get; private set; }

		public ProfilerControlVMType CurrentTabType =>
			Dispatcher.Invoke
			(
				() =>
				{
					// Falls back to the live trace tab's view model while no tab has been
					// activated yet.
					ProfilerControlVM activeProfilerControl = CurrentTabViewModel ?? DynTraceTab.DataContext as ProfilerControlVM;
					return activeProfilerControl?.ViewModelType ?? ProfilerControlVMType.Unknown;
				}
			);

		public TracingControlVM TraceTabViewModel => Dispatcher.Invoke(() => DynTraceTab?.DataContext as TracingControlVM);

		public StatisticsControlVM StatisticsTabViewModel => Dispatcher.Invoke(() => DynStatistics.DataContext as StatisticsControlVM);
		public ProfilerControlVM CurrentTabViewModel { get; set; }

		public void OpenTraceFile(string fileName)
		{
			ExecuteBackgroundAction(GetTraceActionMethod(fileName, true), fileName, Properties.Resources.DataLoading);
		}

		#region Update controls

		public void UpdateControls()
		{
			ProfilerControlVM profilerControl = CurrentTabViewModel;

			btnOpen.IsEnabled = true;
			btnStatisticsReload.IsEnabled = true;

			// In file-only mode Save is always enabled. When connected, it is enabled only on the
			// live trace or statistics tab. For example, a connected window whose active tab is an
			// opened file of type Trace gets false here.
			btnSave.IsEnabled = !ConnectedToServer || (profilerControl?.ViewModelType.OneOf
				(
					ProfilerControlVMType.DynTrace,
					ProfilerControlVMType.DynStatistics
				) ?? false);

			// Start and Stop are visible only when connected, and only one of them is visible at a
			// time.
			btnTraceStart.IsVisible = !IsTracing && ConnectedToServer;
			btnTraceStop.IsVisible = IsTracing && ConnectedToServer;
			btnTraceStart.IsEnabled = !IsTracing;
			btnTraceStop.IsEnabled = IsTracing;
			// Clear needs an active live trace or statistics tab. A null CurrentTabViewModel
			// disables it.
			btnTraceClear.IsEnabled = profilerControl != null
				&& profilerControl.ViewModelType.OneOf
				(
					ProfilerControlVMType.DynTrace,
					ProfilerControlVMType.DynStatistics
				);
		}

		private void Initialize(ServerProfilerService profiler)
		{
			// Everything that depends on the server connection is keyed off this flag, which is
			// fixed for the window's lifetime.
			ConnectedToServer = profiler != null;

			if (ConnectedToServer)
			{
				Title = Properties.Resources.ProfilerWindowTitle + " - " + profiler.ServerName;
			}

			DataContext = new ProfilerControlVM(Properties.Resources.ProfilerControlVmMainContext, Dispatcher, ProfilerControlVMType.MainWindow, true);

			// The system tabs are created in a fixed order, so the live trace tab is first;
			// WindowLoaded relies on this when it selects index 0.
			DynTraceTab = DxDocumentPanelFactory.CreateDynTraceTabItem(this, Dispatcher, profiler, Properties.Resources.tabTrace);
			mainDocumentGroup.Items.Add(DynTraceTab);

			DynStatistics = DxDocumentPanelFactory.CreateDynStatisticsTabItem(Dispatcher, profiler, Properties.Resources.tabStatistics);
			mainDocumentGroup.Items.Add(DynStatistics);

			DynDeadlocks = DxDocumentPanelFactory.CreateDynDeadlocksTabItem(Dispatcher, profiler, Properties.Resources.tabDeadlocks);
			mainDocumentGroup.Items.Add(DynDeadlocks);
		}

		#endregion Update controls

		#region MenuItems

		/// <summary>
		/// Chooses the handler from the extension, compared case-insensitively. "a.DB" or "a.trace"
		/// maps to OpenBinTrace when opening and SaveSQLiteTrace when saving. ".xml" maps to
		/// OpenXml or SaveXml. ".csv" can only be saved. Opening a ".csv" file, or using any other
		/// extension, throws InvalidOperationException.
		/// </summary>
		private Action<string> GetTraceActionMethod(string fileName, bool open)
		{
			Action<string> traceAction = null;
			string fileExt = Path.GetExtension(fileName);
			if (string.Compare(fileExt, ".trace", StringComparison.OrdinalIgnoreCase) == 0 ||
				string.Compare(fileExt, ".db", StringComparison.OrdinalIgnoreCase) == 0)
			{
				traceAction = open ? (Action<string>)OpenBinTrace : SaveSQLiteTrace;
			}
			else if (string.Compare(fileExt, ".xml", StringComparison.OrdinalIgnoreCase) == 0)
			{
				traceAction = open ? (Action<string>)OpenXml : SaveXml;
			}
			else if (string.Compare(fileExt, ".csv", StringComparison.OrdinalIgnoreCase) == 0)
			{
				traceAction = open ? throw new InvalidOperationException("GetTraceActionMethod: " + fileExt) : (Action<string>)SaveCsvTrace;
			}
			else
			{
				throw new InvalidOperationException("GetTraceActionMethod: " + fileExt);
			}

			return traceAction;
		}

		private void OpenMenuItem(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
		{
			var openFileDialog = new OpenFileDialog
			{
				Filter = Properties.Resources.OpenTraceFileMasks
			};

			// ShowDialog returns bool?, so this check treats both cancel (false) and null as "do
			// nothing".
			if (openFileDialog.ShowDialog() != true)
			{
				return;
			}

			string fileName = openFileDialog.FileName;
			OpenTraceFile(fileName);
		}

		private void SaveMenuItem(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
		{
			if (ConnectedToServer && _profiler == null)
			{
				return;
			}

			ProfilerControlVMType tabType = CurrentTabType;

			// Live trace tabs and opened trace-file tabs share the trace save masks. The extension
			// the user picks there decides the format.
			if (tabType.OneOf(ProfilerControlVMType.DynTrace, ProfilerControlVMType.Trace))
			{
				ShowSaveDialog(Properties.Resources.SaveTraceFileMasks);
				return;
			}

			// The default statistics file name is the database name followed by the timestamp in
			// brackets. The format avoids colons so the name is valid on Windows.
			if (tabType == ProfilerControlVMType.DynStatistics && _profiler != null)
			{
				var saveFileDialog = new SaveFileDialog
				{
					Filter = Properties.Resources.StatisticsFileMasks,
					FileName = $"{_profiler.ServerStatistics.Database} [{DateTime.Now.ToString(_traceFileNameDateTimeFormat)}]"
				};

				if (saveFileDialog.ShowDialog() != true)
				{
					return;
				}

				// Saving statistics runs directly on the UI thread, without the taskbar progress
				// that ExecuteBackgroundAction provides.
				DatabaseStatisticsCollector.SaveDatabaseStatistics(saveFileDialog.FileName, _profiler.ServerStatistics);
			}
		}

		private void ExportMenuItem(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
		{
			// Export uses the same save path as Save but with different masks. The chosen
			// extension, e.g. ".csv", still selects the handler.
			ShowSaveDialog(Properties.Resources.ExportTraceFileMasks);
		}

		private void ShowSaveDialog(string filter)
		{
			string fileNameDateTime = DateTime.Now.ToString(_traceFileNameDateTimeFormat);
			string fileName = BuildTraceFileName(fileNameDateTime);

			var saveFileDialog = new SaveFileDialog
			{
				Filter = filter,
				FileName = fileName
			};

			if (saveFileDialog.ShowDialog() != true)
			{
				return;
			}

			ExecuteBackgroundAction(GetTraceActionMethod(saveFileDialog.FileName, false), saveFileDialog.FileName, Properties.Resources.DataSaving);
		}

		/// <summary>
		/// Labels loaded statistics with their source file. For example, database "Main" loaded
		/// from "D:\s\a.zip" becomes "Main ['D:\s\a.zip']".
		/// </summary>
		private static string BuildDatabaseName(string fileName, ToolkitDatabaseInformation info)
		{
			return $"{info.Database} ['{fileName}']";
		}

		private string BuildTraceFileName(string dateTime)
		{
			// Covers both file-only mode and a connection without a known database. Both give just
			// "Trace " plus the timestamp.
			if (_profiler?.ServerStatistics?.Database == null)
			{
				return "Trace " + dateTime;
			}

			return "Trace " + _profiler.ServerStatistics.Database + " [" + dateTime + "]";
		}

		private void StartStopMenuItem(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
		{
			// Goes through the IsTracing setter, so this has no effect when there is no live trace
			// tab.
			IsTracing = !IsTracing;
			UpdateControls();
		}

		private void ClearMenuItem(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
		{
			ProfilerControlVMType tabType = CurrentTabType;

			if (tabType == ProfilerControlVMType.DynTrace)
			{
				if (!(CurrentTabViewModel is TracingControlVM tracingControlVM))
				{
					return;
				}

				// Tracing is switched off while rows and counters are cleared, so nothing arrives
				// mid-clear. It is switched back on afterwards, whatever its state was before.
				IsTracing = false;

				tracingControlVM.DataRequest.Clear();

				if (DynTraceTab.Content is TraceControl control)
				{
					control.ClearCounters();
				}

				IsTracing = true;
			}
			else if (tabType == ProfilerControlVMType.DynStatistics)
			{
				if (!(CurrentTabViewModel is StatisticsControlVM statisticsControlVM))
				{
					return;
				}

				// After clearing, the current server's statistics are added back when connected,
				// so only loaded files are dropped.
				statisticsControlVM.DatabasesStatistics.Clear();

				if (_profiler != null)
				{
					statisticsControlVM.AddStatistics(_profiler.ServerStatistics, false);
				}
			}

			UpdateControls();
		}

		private void LoadStatisticsMenuItem(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
		{
			var openFileDialog = new OpenFileDialog
			{
				Filter = Properties.Resources.StatisticsFileMasks,
				CheckFileExists = true,
				Multiselect = true
			};

			if (openFileDialog.ShowDialog() != true)
			{
				return;
			}

			foreach (string fileName in openFileDialog.FileNames)
			{
				ToolkitDatabaseInformation info;
				// ".zip" files use the older loader and every other file uses the current one. A
				// file that loads as null is skipped without a message.
				if (fileName.EndsWith(_fileExtZip, StringComparison.OrdinalIgnoreCase))
				{
					info = DatabaseStatisticsCollector.LoadDatabaseStatisticsOld(fileName);
				}
				else
				{
					info = DatabaseStatisticsCollector.LoadDatabaseStatistics(fileName);
				}

				if (info == null)
				{
					continue;
				}

				// The database name is rewritten before adding, so the same database loaded from
				// two files stays distinguishable.
				info.Database = BuildDatabaseName(fileName, info);
				// The tab's view model is made on its first selection; statistics loaded before
				// that make it here.
				if (DynStatistics.Control is DocumentPanelControl control && !control.IsDataInitilalized)
				{
					control.Initialize(_profiler, DynStatistics, control.Title);
				}

				StatisticsTabViewModel.AddStatistics(info);
			}

			// After loading, the statistics tab is selected and recorded as current. Recording it
			// here, rather than waiting for activation, keeps UpdateControls accurate.
			mainDocumentGroup.SelectedTabIndex = mainDocumentGroup.Items.IndexOf(DynStatistics);
			CurrentTabViewModel = DynStatistics.DataContext as ProfilerControlVM;
			UpdateControls();
		}

		/// <summary>
		/// Выполнить действие в фоновом режиме.
		/// </summary>
		private void ExecuteBackgroundAction(Action<string> actionXml, string fileName, string statusInProcess)
		{
			// Runs the action synchronously on the calling thread. The taskbar shows indeterminate
			// progress until it returns.
			EnableControlsForSerialization(false);

			try
			{
				var stopwatch = Stopwatch.StartNew();

				actionXml(fileName);

				stopwatch.Stop();
				_ = $@"ServerProfiler::ProfilerWindow. Действие '{statusInProcess}' с файлом {fileName} " +
				    $@"выполнено за {stopwatch.Elapsed}";
			}
			catch (Exception e)
			{
				// The exception is logged and swallowed, so the restore call below still runs
				// after a failure.
				Logger.LogError(e);
				Dispatcher.Invoke(() => DXMessageBox.Show(Properties.Resources.Error_SaveTraceDetails, Properties.Resources.Error_SaveTrace));
			}

			EnableControlsForSerialization(true);
		}

		/// <summary>
		/// Показать(скрыть) индикатор прогресса на панели задач при сериализации\десериализации.
		/// </summary>
		private void EnableControlsForSerialization(bool isEnabled)
		{
			// Progress None hides the indicator. Indeterminate shows busy without a percentage.
			TaskbarItemInfo.ProgressState = isEnabled
				? TaskbarItemProgressState.None
				: TaskbarItemProgressState.Indeterminate;
		}

		private void OpenXml(string fileName)
		{
			// An XML trace is fully deserialized into memory and then handed to a new tab.
			var deserializeFromFile = XmlHelper.DeserializeFromFile<ObservableCollection<ServerRequestInfo>>(fileName);
			OpenTraceInNewTab(fileName, deserializeFromFile);
		}

		private void SaveXml(string fileName)
		{
			// Saving applies only when a trace view model is active. In any other case the call
			// silently writes nothing.
			if (!(CurrentTabViewModel is TracingControlVM tracingControlVm))
			{
				return;
			}

			// Only requests whose IsEnabled flag is set are written.
			var resultCollection = new ObservableCollection<ServerRequestInfo>(tracingControlVm.DataRequest.Where(request => request.IsEnabled));

			XmlHelper.Serialize(fileName, resultCollection);
		}

		private void OpenBinTrace(string fileName)
		{
			try
			{
				// First tries to open the file as a database-backed trace, passing no collection.
				// Any exception falls back to the legacy binary format.
				OpenTraceInNewTab(fileName);
			}
			catch
			{
				OpenLegacyTrace(fileName);
			}
		}

		private void OpenLegacyTrace(string fileName)
		{
			// The legacy format is deserialized with a defragmentation method and a type converter
			// supplied by ServerRequestInfo and TraceTypesDeserializationConverter.
			var deserializeFromFile = BinarySerializerHelper.OpenBinary<ObservableCollection<ServerRequestInfo>>
			(
				fileName,
				ServerRequestInfo.DefragmentationMethod,
				TraceTypesDeserializationConverter.Instance
			);

			OpenTraceInNewTab(fileName, deserializeFromFile);
		}

		/// <summary>
		/// Функция создает новую вкладку для отображения трассировки, по возможности загружает
		/// данные трассировки на вкладку и добавляет созданную вкладку в коллекцию.
		/// </summary>
		/// <param name="fileName">Имя файла для открытия.</param>
		/// <param name="trace">Трассировка.</param>
		public void OpenTraceInNewTab(string fileName, ObservableCollection<ServerRequestInfo> trace = null)
		{
			// Marshals onto the UI thread and blocks until the tab is built, so callers on other
			// threads get a finished tab.
			Dispatcher.Invoke
			(
				() =>
				{
					// The final argument tells the factory whether preloaded rows are supplied. It
					// is false for database-backed files.
					DocumentPanel item = DxDocumentPanelFactory.CreateTabItemAction
					(
						this,
						_profiler,
						fileName,
						trace != null
					);

					if (item.Content is TraceControl control)
					{
						try
						{
							var dataRequest = control.ViewModel.DataRequest;
							// Blocks until the insert completes, so the counts set afterwards
							// refer to the loaded data.
							dataRequest.InsertRange(trace).AsTask().Wait();
							// The grid shows every row the trace database holds (the live tab counts
							// its requests as they come).
							dataRequest.CountByFilter = 0;
							dataRequest.Count = dataRequest.CountByFilter;
							// Signals a reset so bound views reload everything at once, then
							// refreshes the control's buttons and filter choices.
							dataRequest.InvokeCollectionReset();
							control.UpdateControls();
							control.InitializeFilters();
						}
						catch (Exception ex)
						{
							Logger.LogError(ex);
							// Rethrown after logging so OpenBinTrace can fall back to the legacy
							// loader, and ExecuteBackgroundAction shows its error box.
							throw;
						}
					}

					mainDocumentGroup.Items.Add(item);
					// The new tab is appended, selected and made current, so a following Save
					// applies to it.
					mainDocumentGroup.SelectedTabIndex = mainDocumentGroup.Items.Count - 1;
					CurrentTabViewModel = item.DataContext as ProfilerControlVM;
					UpdateControls();
				}
			);
		}

		private void SaveSQLiteTrace(string fileName)
		{
			if (!(CurrentTabViewModel is TracingControlVM viewModel))
			{
				return;
			}

			// Writes the active trace's data store to the chosen file as a backup copy.
			viewModel.DataRequest.Backup(fileName);
		}

		private void SaveCsvTrace(string fileName)
		{
			if (!(CurrentTabViewModel is TracingControlVM viewModel))
			{
				return;
			}

			// Exports the active trace to CSV through its data store.
			viewModel.DataRequest.Export(fileName);
		}

		#endregion MenuItems

		#region Работа с окном

		/// <summary>
		///   Событие закрытия формы.
		/// </summary>
		private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			try
			{
				// Errors while disposing the profiler are shown to the user instead of blocking
				// the close.
				_profiler?.Dispose();
			}
			catch (Exception ex)
			{
				DXMessageBox.Show(this, ex.ToStringCustom(), Properties.Resources.Error);
			}
		}

		private void WindowLoaded(object sender, RoutedEventArgs e)
		{
			// Selects the live trace tab on startup and sets the initial button state.
			mainDocumentGroup.SelectedTabIndex = 0;
			UpdateControls();
		}

		private void MainDocumentGroup_OnSelectedItemChanged(object sender, SelectedItemChangedEventArgs e)
		{
			// A tab's data is initialized on its first selection only. LoadStatisticsMenuItem does
			// the same for the statistics tab when it has not been selected yet.
			if (e.Item is DocumentPanel documentPanel && documentPanel.Control is DocumentPanelControl control && !control.IsDataInitilalized)
			{
				control.Initialize(_profiler, documentPanel, control.Title);
			}

			UpdateControls();
		}

		private void DockItemClosing(object sender, ItemCancelEventArgs e)
		{
			// System tabs cannot be closed. The trace database is stopped only when the close
			// goes ahead.
			e.Cancel = (e.Item.DataContext as ProfilerControlVM)?.IsSystem ?? false;
			UpdateControls();

			if (!e.Cancel && e.Item.DataContext is TracingControlVM control)
			{
				control.DataRequest.StopDatabase();
			}
		}

		private void DockItemActivated(object sender, DockItemActivatedEventArgs ea)
		{
			// A null item leaves no current tab. UpdateControls then disables Clear and, when
			// connected, Save.
			CurrentTabViewModel = ea.Item?.DataContext as ProfilerControlVM;
			UpdateControls();
		}

		#endregion Работа с окном

		#region Обработчики событий

		private void CloseMenuItem(object sender, DevExpress.Xpf.Bars.ItemClickEventArgs e)
		{
			Close();
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// In file-only mode the window closes without confirmation.
			if (!ConnectedToServer)
			{
				return;
			}

			// Answering Yes disposes the profiler and lets the close proceed. Any other answer
			// cancels the close.
			if (DXMessageBox.Show
				(
					Properties.Resources.ConfirmCloseApplication,
					Title,
					MessageBoxButton.YesNo,
					MessageBoxImage.Question
				)
				== MessageBoxResult.Yes)
			{
				_profiler?.Dispose();
			}
			else
			{
				e.Cancel = true;
			}
		}

		#endregion Обработчики событий
	}
}
