using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraReports.UI;

namespace SelroLia.Reporting.Custom.Design
{
	/// <summary>
	/// The designer of a custom report's template: the report's layout with the data set its
	/// bands can be bound to (the BOM's group tables and the report parameters); OK saves the
	/// layout to the template file.
	/// </summary>
	public class DesignerForm : XtraForm
	{
		private readonly PropertyGrid _propertyGrid;
		private readonly TreeView _dataSource;
		private String _templateFilePath;

		public DesignerForm()
		{
			Text = "Report designer";
			Width = 800;
			Height = 600;

			_dataSource = new TreeView { Dock = DockStyle.Left, Width = 260 };
			_propertyGrid = new PropertyGrid { Dock = DockStyle.Fill };
			var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var ok = new Button { Text = "OK" };
			ok.Click += (sender, e) =>
			{
				Report.SaveLayout(_templateFilePath);
				DialogResult = DialogResult.OK;
			};
			buttons.Controls.Add(cancel);
			buttons.Controls.Add(ok);
			Controls.Add(_propertyGrid);
			Controls.Add(_dataSource);
			Controls.Add(buttons);
			AcceptButton = ok;
			CancelButton = cancel;
		}

		/// <summary>
		/// The data set the report's bands and parameters are bound to.
		/// </summary>
		public DataSet DataSet { get; } = new DataSet();

		public XtraReport Report { get; private set; }

		/// <summary>
		/// Opens the template's layout (a new report when the file is empty or missing).
		/// </summary>
		public void Initialize(String templateFilePath)
		{
			_templateFilePath = templateFilePath;
			Report = File.Exists(templateFilePath) && new FileInfo(templateFilePath).Length > 0
				? XtraReport.FromFile(templateFilePath, true)
				: new XtraReport();

			_dataSource.Nodes.Clear();
			foreach (DataTable table in DataSet.Tables)
			{
				var node = _dataSource.Nodes.Add(table.TableName);
				foreach (DataColumn column in table.Columns)
				{
					node.Nodes.Add(column.ColumnName);
				}
			}
			_propertyGrid.SelectedObject = Report;
		}
	}
}
