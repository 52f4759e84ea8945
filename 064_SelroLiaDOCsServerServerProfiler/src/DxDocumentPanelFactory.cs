/*
 * Builds DevExpress docking DocumentPanel tabs for the profiler. Statistics, deadlocks and
 * live-trace tabs cannot be closed, while tabs for trace files opened from disk can. Every tab
 * goes through CreateTabItem, which shortens long captions, stores a ProfilerControlVMType in Tag
 * and sets the caption color. The Dyn* methods build the panel inside Dispatcher.Invoke so the WPF
 * controls are created on the dispatcher's thread, while CreateTabItemAction builds on the calling
 * thread. ClientViewInfo is a small value type describing a client view, compared by id and
 * case-insensitive name.
 */
using DevExpress.Xpf.Docking;
using System;
using System.IO;
using System.Windows.Media;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.ServerProfiler.Common.Contracts;
using SelroLia.DOCs.ServerProfiler.Common.Tracing;
using SelroLia.DOCs.ServerProfiler.Common.Tracing.Migrations;
using SelroLia.DOCs.Server.ServerProfiler.UI.Controls;
using System.Windows.Threading;

namespace SelroLia.DOCs.Server.ServerProfiler.UI
{
    public static class DxDocumentPanelFactory
    {
        public class ClientViewInfo
        {
            public ClientViewInfo()
            {
            }

            /// <summary>
            /// The null check matters for both constructors, because the two-argument overload
            /// chains here first.
            /// </summary>
            public ClientViewInfo(Data.Profiler.ClientViewInfo clientViewInfo)
            {
                if (clientViewInfo == null)
					throw new ArgumentNullException(nameof(clientViewInfo));

                ClientViewId = clientViewInfo.ClientViewId;
                Name = clientViewInfo.Name;
                LastVisit = clientViewInfo.LastVisit;
                Visits = clientViewInfo.Visits;
            }

            public ClientViewInfo(string clientViewName, Data.Profiler.ClientViewInfo clientViewInfo)
                : this(clientViewInfo)
			{
				// A null or empty override keeps the name copied from the source object.
				Name = !string.IsNullOrEmpty(clientViewName) ? clientViewName : clientViewInfo.Name;
			}

            public int ClientViewId { get; }
            public string Name { get; }
            public DateTime LastVisit { get; }
            public int Visits { get; }

            public override bool Equals(object obj)
            {
                // Names compare case-insensitively, so the same id with "Main" and "main" is
                // equal; GetHashCode uses the matching comparer to stay consistent with this.
                return obj is ClientViewInfo clientViewInfo &&
                        ClientViewId == clientViewInfo.ClientViewId &&
                        string.Equals(Name, clientViewInfo.Name, StringComparison.OrdinalIgnoreCase);
            }

            public override int GetHashCode()
            {
                // The shift binds tighter than the XOR. An int hashes to its own value, so any id
                // below 16,777,216 shifts to 0 and such objects hash by name alone; equal objects
                // still hash alike.
                return ClientViewId.GetHashCode() >> 24 ^ (Name != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Name) : 0);
            }

            public override string ToString()
            {
                return Name;
            }
        }

        private const int _tabNameMaxLength = 30;

        /// <summary>
        /// A null profiler selects DynStatisticsInfo, otherwise StatisticsInfo, as the tab's Tag.
        /// Invoke is synchronous, so res is assigned before it is returned.
        /// </summary>
        internal static DocumentPanel CreateDynStatisticsTabItem(Dispatcher dispatcher, ServerProfilerService profiler, string header)
        {
            DocumentPanel res = null;

            dispatcher.Invoke(() =>
            {
                res = CreateTabItem(header, profiler is null ? ProfilerControlVMType.DynStatisticsInfo : ProfilerControlVMType.StatisticsInfo, Colors.Black);
                StatisticsControl control = new StatisticsControl();
                res.Content = control;
                res.AllowClose = false;
            });

            return res;
        }

		internal static DocumentPanel CreateDynDeadlocksTabItem(Dispatcher dispatcher, ServerProfilerService profiler, string header)
		{
			DocumentPanel res = null;

			dispatcher.Invoke(() =>
			{
				res = CreateTabItem(header, ProfilerControlVMType.DynDeadlocksInfo, Colors.Black);
				DeadlocksControl control = new DeadlocksControl();
				res.Content = control;
				res.AllowClose = false;
			});

			return res;
		}

		/// <summary>
		/// The same null test picks DynTrace or Trace, and the last Initialize argument is true
		/// only when a profiler is passed. The panel takes the control's DataContext, so bindings
		/// on the tab see the trace view model.
		/// </summary>
		public static DocumentPanel CreateDynTraceTabItem(IProfilerWindow profilerWindow, Dispatcher dispatcher, ServerProfilerService profiler, string header)
        {
            DocumentPanel res = null;

            dispatcher.Invoke(() =>
            {
                res = CreateTabItem(header, profiler is null ? ProfilerControlVMType.DynTrace : ProfilerControlVMType.Trace, Colors.Black);
                TraceControl control = new TraceControl();
                res.Content = control;
                control.Initialize(profilerWindow, profiler, new TraceOptions(), profiler != null);
                control.ViewModel.Name = header;
                res.DataContext = control.DataContext;
                res.AllowClose = false;
            });

            return res;
        }

        private static DocumentPanel CreateTabItem(string header, object tag, Color foreground)
        {
            // A header over 30 characters is first reduced to its file name, and the result is
            // then always passed to TrimStringWithCenterCrop with the 30-character limit.
            if (header.Length > _tabNameMaxLength)
            {
                // Any exception from GetFileName is swallowed, and the unchanged header goes on to
                // be cropped.
                try
                {
                    header = Path.GetFileName(header);
                }
                catch (Exception)
                {
                }

                header = header.TrimStringWithCenterCrop(_tabNameMaxLength);
            }

            DocumentPanel res = new DocumentPanel
            {
                Tag = tag
            };
            res.Caption = header;
            res.Foreground =new SolidColorBrush(foreground);

            res.AllowContextMenu = false;
            res.AllowRename = false;
            // This closable default is overridden to false by the Dyn* methods after this returns.
            res.AllowClose = true;

            return res;
        }

        /// <summary>
        /// Opens a trace file as a closable tab; DeleteDatabase is false either way. A temporary
        /// file is recreated and writable and keeps the default FilePath of TraceOptions. A
        /// non-temporary file is read-only, so "D:\logs\run.db" gives FileName "run.db" and
        /// FilePath "D:\logs".
        /// </summary>
        internal static DocumentPanel CreateTabItemAction(IProfilerWindow profilerWindow, ServerProfilerService profiler,
            string fileName, bool temporary)
        {
            TraceOptions traceOptions = new TraceOptions
            {
                DeleteDatabase = false,
                RecreateDatabase = temporary,
                FileName = Path.GetFileName(fileName),
                ReadOnly = !temporary,
                Temporary = temporary
            };
			traceOptions.FilePath = temporary ? traceOptions.FilePath : Path.GetDirectoryName(fileName);

			TraceControl control = new TraceControl();
            control.Initialize(profilerWindow, profiler, traceOptions, false);
            control.ViewModel.Name = fileName;
            control.ViewModel.IsSystem = false;
            control.ViewModel.ViewModelType = ProfilerControlVMType.Trace;
			
            // The full path is the header, so long paths get shortened. SteelBlue sets file tabs
            // apart from the black dynamic tabs.
            DocumentPanel res = CreateTabItem(fileName, ProfilerControlVMType.Trace, Colors.SteelBlue);
            res.Content = control;
            res.DataContext = control.DataContext;

            return res;
        }

    }
}
