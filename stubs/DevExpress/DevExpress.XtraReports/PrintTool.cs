// Stand-in for DevExpress's print tool and parameter panel (DevExpress.XtraReports.UI,
// DevExpress.XtraPrinting, DevExpress.XtraReports.ParameterPanel): the print tool of a report, the
// builder of the form that asks for its parameters, and the parameters control, a panel with a
// text box for each visible parameter.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraReports;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.ParameterPanel;

namespace DevExpress.XtraPrinting
{
	public class PrintTool : IDisposable
	{
		public IWin32Window Owner { get; set; }

		public bool AutoShowParametersPanel { get; set; }

		public virtual void Dispose()
		{
		}
	}

	public static class PrintingSettings
	{
		public static bool UseNewParameterPanel { get; set; }
	}
}

namespace DevExpress.XtraReports.UI
{
	public class ReportPrintTool : DevExpress.XtraPrinting.PrintTool
	{
		public ReportPrintTool(IReport report, bool useAsyncDocumentCreation = false)
		{
			Report = report ?? throw new ArgumentNullException(nameof(report));
			if (report is XtraReport xtraReport)
			{
				xtraReport.ParametersRequestBeforeShow += OnParametersRequest;
			}
		}

		public IReport Report { get; }

		/// <summary>
		/// Shows the form that asks for the parameters, when the panel is to be shown.
		/// </summary>
		private void OnParametersRequest(object sender, EventArgs e)
		{
			if (AutoShowParametersPanel)
			{
				CreateParametersFormBuilder().AttachPanel(CancellationToken.None);
			}
		}

		protected virtual ParameterPanelBuilder CreateParametersFormBuilder()
		{
			return new ParameterFormBuilder<ParametersControl>(Report, this);
		}

		public override void Dispose()
		{
			if (Report is XtraReport xtraReport)
			{
				xtraReport.ParametersRequestBeforeShow -= OnParametersRequest;
			}
		}
	}
}

namespace DevExpress.XtraReports.ParameterPanel
{
	public class ParameterInfo
	{
		public ParameterInfo(Parameter parameter)
		{
			Parameter = parameter;
		}

		public Parameter Parameter { get; }
	}

	public abstract class ParameterPanelBuilder
	{
		public abstract void AttachPanel(CancellationToken cancellationToken);
	}

	public class ParameterFormBuilder<TParametersControl> : ParameterPanelBuilder
		where TParametersControl : IParametersControl, new()
	{
		public ParameterFormBuilder(IReport report, DevExpress.XtraPrinting.PrintTool printTool)
		{
			Report = report;
			PrintTool = printTool;
			ParametersInfo = report.Parameters.Select(p => new ParameterInfo(p)).ToList();
		}

		public IReport Report { get; }

		public DevExpress.XtraPrinting.PrintTool PrintTool { get; }

		public IList<ParameterInfo> ParametersInfo { get; }

		public string ParametersRequestCaption => "Parameters";

		/// <summary>
		/// Asks for the visible parameters in a dialog over the print tool's owner.
		/// </summary>
		public override void AttachPanel(CancellationToken cancellationToken)
		{
			if (!ParametersInfo.Any(a => a.Parameter.Visible))
			{
				return;
			}

			using (var form = new Form { Text = ParametersRequestCaption, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen })
			{
				var control = new TParametersControl();
				control.InitializeAsync(Report, null, ParametersInfo, cancellationToken).GetAwaiter().GetResult();
				form.Controls.Add(control as Control);
				form.ClientSize = control.BestSize;
				form.ShowDialog(PrintTool.Owner);
			}
		}
	}

	public interface IParametersControl
	{
		Task InitializeAsync(IReport report, object documentSource, IEnumerable<ParameterInfo> parametersInfo, CancellationToken cancellationToken);

		Size BestSize { get; }
	}

	/// <summary>
	/// A panel with the name and a text box for each visible parameter.
	/// </summary>
	public class ParametersControl : UserControl, IParametersControl
	{
		public Task InitializeAsync(IReport report, object documentSource, IEnumerable<ParameterInfo> parametersInfo, CancellationToken cancellationToken)
		{
			var top = 8;
			foreach (var info in parametersInfo.Where(i => i.Parameter.Visible))
			{
				Controls.Add(new Label { Text = info.Parameter.Name, Left = 8, Top = top + 3, Width = 120 });
				Controls.Add(new TextBox { Name = info.Parameter.Name, Left = 136, Top = top, Width = 160 });
				top += 28;
			}
			Size = BestSize = new Size(304, top + 8);
			return Task.CompletedTask;
		}

		public Size BestSize { get; private set; }
	}

	public class ParameterPanelUserControl : ParametersControl
	{
	}
}
