/*
 * Builds a dataset for a BOM report, loads a report template, binds the template to that dataset
 * and exports the finished document to a file. Generate runs the base generation, then adds one
 * table per BOM group (linked by relations where asked), a one-row table of global parameter
 * values, and finally renames tables and relations. OutputReport points every data-aware part of
 * the template at that dataset and builds the document. If the report has parameters, it can show
 * a parameter dialog owned by the WPF main window, running on that window's dispatcher thread.
 * CreateDesignerDataSource builds the same schema without the parameter row.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraPrinting;
using DevExpress.XtraPrinting.Native;
using DevExpress.XtraReports;
using DevExpress.XtraReports.Native;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.ParameterPanel;
using DevExpress.XtraReports.UI;
using DevExpress.XtraRichEdit;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Resources;
using SelroLia.Reporting.Bom;

namespace SelroLia.Reporting.Custom
{
	public class GeneratorHelper : DataSetBomGenerator.GeneratorHelper
	{
		#region Class Constants

		/// <summary>
		/// The table name comes from resources and is used both to create the parameters table and
		/// to look it up again.
		/// </summary>
		private static string ParametersTable => SelroLia.Reporting.Custom.Properties.Resources.ReportParameters;

		#endregion

		#region Constructors

		public GeneratorHelper(Generator generator)
			: base(generator)
		{
		}

		#endregion

		#region Public Methods

		public override void Generate(DataTable masterTable, IReportGenerationContext context)
		{
			base.Generate(masterTable, context);

			// Renaming runs last because FillReportParametersDataset looks its table up by the
			// name from resources, and that lookup would fail once any '.' in the name has become
			// '>'.
			FillDataSetWithGroups(masterTable.DataSet, null, Properties.Groups);
			FillReportParametersDataset(Properties.GlobalParameters, masterTable.DataSet);
			RefreshNames(masterTable.DataSet);

			OutputReport(context, masterTable.DataSet);
		}

		public override bool ContainsGroupNameInDataRow(DataRow dataRow, BomGroup group)
		{
			// Always reports no match, whatever the row or group.
			return false;
		}

		#endregion

		#region Private Methods

		private void OutputReport(IReportGenerationContext context, DataSet dataSet)
		{
			using (var report = XtraReport.FromFile(context.TemplateFilePath, true))
			{
				// Script references are unquoted, and relative paths are resolved against the
				// current directory, so "\"lib\\x.dll\"" becomes CurrentDirectory\lib\x.dll. The
				// query is lazy, so Any and Join each re-run it.
				var scripts = report.ScriptReferences.Where(sr => !sr.IsNullOrWhiteSpace()).Select(sr =>
				{
					var trimFileName = sr.Trim('"');
					return Path.IsPathRooted(trimFileName) ? trimFileName : Path.Combine(Environment.CurrentDirectory, trimFileName);
				});
				if (scripts.Any())
					report.ScriptReferencesString = string.Join(Environment.NewLine, scripts);
				// Walks the control tree recursively from this band, giving the dataset to data
				// containers that name a DataMember.
				ApplyDataSourceToXRControls(new[]{report.Band}, dataSet);
				ApplyCalculatedFieldsDataSource(report, dataSet);
				ApplyParametersDataSource(report, dataSet);
				ApplyDataSourceToFormattingRules(report, dataSet);
				// Stays null until the current cursor state is captured, and is shared by both
				// handlers and the finally block.
				bool? useWaitCursor = null;
				try
				{
					useWaitCursor = Application.UseWaitCursor;
					report.ParametersRequestBeforeShow += (sender, e) =>
					{
						// Hides the wait cursor while the parameter dialog is open.
						Application.UseWaitCursor = false;
					};
					report.ParametersRequestSubmit += (sender, e) =>
					{
						if (useWaitCursor.HasValue)
						{
							Application.UseWaitCursor = useWaitCursor.Value;
							useWaitCursor = null; // Prevent multiple attempts to reset the mouse cursor.
						}
					};
					// Null when no WPF application is running, and then R runs on the calling
					// thread.
					var mainWindow = System.Windows.Application.Current?.Dispatcher;
					void R()
					{
						var window = System.Windows.Application.Current?.MainWindow;
						// The wrapper lets a WinForms parameter dialog be owned by the WPF main
						// window, and a null owner leaves it unowned.
						using (var printTool = new PrintToolSupportsOwner(window != null ? new WindowWrapper(window) : null, report))
						{
							// The parameters panel is offered only when the report has at least
							// one parameter.
							printTool.AutoShowParametersPanel = report.Parameters.Count > 0;
							report.CreateDocument(false);
							report.RequestParameters = false; // prevent double dialog.
							SaveReport(context.ReportFilePath, report);
						}
					}
					// Invoke is synchronous, so the report is still alive inside the using block
					// while R runs on the dispatcher thread.
					if (mainWindow != null && !mainWindow.CheckAccess())
						mainWindow.Invoke(R);
					else
						R();
				}
				finally
				{
					// Restores the cursor if the submit handler never ran, for example when no
					// dialog was shown.
					if (useWaitCursor.HasValue)
						Application.UseWaitCursor = useWaitCursor.Value;
				}
			}
		}

		/// <summary>
		/// A print tool that passes its Owner on to the parameter form builder.
		/// </summary>
		private class PrintToolSupportsOwner : ReportPrintTool
		{
			internal PrintToolSupportsOwner(IWin32Window owner, IReport report, bool useAsyncDocumentCreation = false)
				: base(report, useAsyncDocumentCreation)
			{
				Owner = owner;
			}

			protected override ParameterPanelBuilder CreateParametersFormBuilder()
			{
				// The global printing setting decides which parameters control fills the dialog.
				return !PrintingSettings.UseNewParameterPanel
					? new ParametersFormBuilderSupportsOwner<ParametersControl>(Report, this, Owner)
					: (ParameterPanelBuilder)new ParametersFormBuilderSupportsOwner<ParameterPanelUserControl>(Report, this, Owner);
			}
		}

		private class ParametersFormBuilderSupportsOwner<TParametersControl>(IReport report, PrintTool printTool, IWin32Window owner)
			: ParameterFormBuilder<TParametersControl>(report, printTool)
			where TParametersControl : IParametersControl, new()
		{
			private readonly IWin32Window _owner = owner;

			public override async void AttachPanel(CancellationToken cancellationToken)
			{
				// The dialog is built only if at least one parameter is visible; otherwise nothing
				// is shown.
				if (ParametersInfo.Any(a => a.Parameter.Visible))
				{
					using var form = new XtraForm();
					form.SuspendLayout();
					form.FormBorderStyle = FormBorderStyle.FixedDialog;
					form.TopLevel = true;
					form.ControlBox = false;
					form.ShowInTaskbar = false;
					form.StartPosition = FormStartPosition.CenterScreen;
					form.Text = ParametersRequestCaption;
					var parametersControl = new TParametersControl();
					// ConfigureAwait(true) resumes on the UI thread, so the form can be changed
					// and shown after the await.
					await parametersControl.InitializeAsync(Report, null, ParametersInfo, cancellationToken).ConfigureAwait(true);
					form.Controls.Add(parametersControl as Control);
					form.ClientSize = parametersControl.BestSize;
					form.ResumeLayout(false);
					// Shown as a modal dialog over the owner window.
					form.ShowDialog(_owner);
				}
			}
		}

		private class WindowWrapper : IWin32Window
		{
			private readonly IntPtr _hwnd;

			public WindowWrapper(System.Windows.Window window)
			{
				// The native handle of the WPF window, used as the dialog owner.
				_hwnd = new System.Windows.Interop.WindowInteropHelper(window).Handle;
			}

			public IntPtr Handle => _hwnd;
		}

		private static void SaveReport(string filePath, XtraReport report)
		{
			var extension = Path.GetExtension(filePath);
			// String switches compare ordinally, so "out.PDF" does not match ".pdf" and falls to
			// the default native save.
			switch (extension)
			{
				case ".csv":
					report.ExportToCsv(filePath);
					break;

				case ".html":
					report.ExportToHtml(filePath);
					break;

				case ".pdf":
					report.ExportOptions.Pdf.ConvertImagesToJpeg = false;
					report.ExportOptions.Pdf.Compressed = false;
					report.ExportToPdf(filePath);
					break;

				case ".rtf":
					report.ExportToRtf(filePath);
					break;

				case ".txt":
					report.ExportToText(filePath);
					break;

				case ".xls":
					report.ExportToXls(filePath);
					break;

				case ".xlsx":
					report.ExportToXlsx(filePath);
					break;

				case ".odt":
					// ODT is produced through an RTF file: out.odt first writes out.rtf beside it,
					// then converts that to OpenDocument.
					var rtfFilePath = Path.ChangeExtension(filePath, ".rtf");
					report.ExportToRtf(rtfFilePath, new RtfExportOptions
					{
						ExportMode = RtfExportMode.SingleFile
					});

					using (var stream = new FileStream(rtfFilePath, FileMode.Open, FileAccess.Read))
					using (var memoryStream = new MemoryStream())
					{
						// The RTF is copied into memory and the document server loads it from that
						// copy.
						stream.CopyTo(memoryStream);
						memoryStream.Position = 0;

						using (var server = new RichEditDocumentServer())
						{
							server.LoadDocument(memoryStream, DocumentFormat.Rtf);
							server.SaveDocument(filePath, DocumentFormat.OpenDocument);
						}
					}

					// The intermediate RTF is deleted only when the ODT file exists.
					if (File.Exists(filePath))
						File.Delete(rtfFilePath);
					break;

				default:
					// Any other extension, including none, is saved in the printing system's own
					// document format.
					report.PrintingSystem.SaveDocument(filePath);
					break;
			}
		}

		private void ApplyDataSourceToXRControls(IList controls, DataSet dataSource)
		{
			foreach (XRControl control in controls)
			{
				// Only containers that name a DataMember get the dataset; all children are still
				// visited.
				if (control is IDataContainer container && !string.IsNullOrEmpty(container.DataMember))
					container.DataSource = dataSource;

				if (control.Controls.Count > 0)
					ApplyDataSourceToXRControls(control.Controls, dataSource);
			}
		}

		public void ApplyCalculatedFieldsDataSource(XtraReport report, DataSet dataSet)
		{
			foreach (var item in report.CalculatedFields.Where(item => !string.IsNullOrEmpty(item.DataMember)))
			{
				item.DataSource = dataSet;
			}
		}

		public void ApplyParametersDataSource(XtraReport report, DataSet dataSet)
		{
			// Only dynamic-list lookups that lack their own data source are pointed at the
			// dataset.
			foreach (var parameter in report.Parameters
				.Where(item => item.LookUpSettings is DynamicListLookUpSettings && item.LookUpSettings.DataSource == null)
				.Select(item => (DynamicListLookUpSettings)item.LookUpSettings))
			{
				parameter.DataSource = dataSet;
			}
		}

		public void ApplyDataSourceToFormattingRules(XtraReport report, DataSet dataSet)
		{
			// Every formatting rule gets the dataset, with no filtering.
			foreach (var item in report.FormattingRuleSheet)
			{
				item.DataSource = dataSet;
			}
		}

		private void FillReportParametersDataset(ReportGlobalParameterCollection parameters, DataSet dataset)
		{
			// When there are no global parameters no table is created, so the null check below
			// returns early.
			CreateReportParametersDataset(parameters, dataset);

			var table = dataset.Tables[ParametersTable];
			if (table == null)
				return;

			// A single row holds every parameter: string columns get the formatted value and all
			// other columns get the original typed value.
			var row = table.NewRow();
			foreach (DataColumn column in table.Columns)
			{
				// Use the formatted value for strings.
				// For other values use the original value.
				row[column] = column.DataType == typeof(string)
					? GetGlobalParameterValue(column.ColumnName)
					: (object)GetGlobalParameterOriginalValue(column.ColumnName);
			}
			table.Rows.Add(row);
			table.AcceptChanges();
		}

		private void CreateReportParametersDataset(ReportGlobalParameterCollection parameters, DataSet dataset)
		{
			// A null or empty collection adds nothing to the dataset.
			if (parameters == null || parameters.Count == 0)
				return;

			// Tables.Add throws if a table with this name already exists in the dataset.
			var table = dataset.Tables.Add(ParametersTable);
			// Parameters without a Tag are skipped, and the Tag becomes the column name, so two
			// parameters with the same Tag make Columns.Add throw.
			foreach (var param in parameters.Where(p => !string.IsNullOrEmpty(p.Tag)))
			{
				table.Columns.Add(param.Tag, param.DataType);
			}

			table.AcceptChanges();
			dataset.AcceptChanges();
		}

		/// <summary>
		/// Builds the designer schema: group tables and an empty parameters table, renamed the same
		/// way as in Generate.
		/// </summary>
		public DataSet CreateDesignerDataSource(BomTemplateProperties properties, DataSet dataSet)
		{
			FillDataSetWithGroups(dataSet, null, properties.Groups);
			CreateReportParametersDataset(properties.GlobalParameters, dataSet);
			RefreshNames(dataSet);
			return dataSet;
		}

		private static void RefreshNames(DataSet dataSet)
		{
			// For example, a table named "Parts.Resistors" becomes "Parts>Resistors".
			foreach (DataTable table in dataSet.Tables)
				table.TableName = table.TableName.Replace('.', '>');

			foreach (DataRelation relation in dataSet.Relations)
				relation.RelationName = relation.RelationName.Replace('.', '>');

			dataSet.AcceptChanges();
		}

		private void FillDataSetWithGroups(DataSet dataSet, DataTable parentGroupTable, BomGroupCollection groups)
		{
			// Depth-first: each group's table is created before its children's, and top-level
			// groups get a null parent, so they never get a relation.
			foreach (var bomGroup in groups)
			{
				var newDataTable = CreateGroupDataTable(dataSet, bomGroup);

				if (bomGroup.IsRelation && parentGroupTable != null)
				{
					CreateDataTablesRelation(parentGroupTable, newDataTable, dataSet);
				}

				FillDataSetWithGroups(dataSet, newDataTable, bomGroup.Children);
			}
		}

		private DataTable CreateGroupDataTable(DataSet dataSet, IBomGroup bomGroup)
		{
			// Delegates to the fuller overload, keeping only the created table and discarding its
			// second output.
			CreateGroupDataTable(dataSet, null, null, bomGroup, out var table, out _);
			return table;
		}

		#endregion
	}
}
