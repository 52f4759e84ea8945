// Stand-in for DevExpress's XtraReport (DevExpress.XtraReports.UI): a report layout read from its
// XML file, its parameters, calculated fields, formatting rules and controls, and the document made
// from it: each band bound to a data member repeats its labels for the rows of that table, a label's
// [Column] fields taking the row's values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using DevExpress.XtraPrinting;
using DevExpress.XtraReports.Parameters;

namespace DevExpress.XtraReports
{
	/// <summary>
	/// Layout loading, saving and export all pass through the report's top band: FromFile and
	/// SaveLayout map it to and from XML elements, and every export reads the lines that
	/// CreateDocument renders, which the Document property builds on first use when CreateDocument
	/// has not been called.
	/// </summary>
	public interface IReport
	{
		ParameterCollection Parameters { get; }
	}
}

namespace DevExpress.XtraReports.UI
{
	public interface IDataContainer
	{
		string DataMember { get; set; }

		object DataSource { get; set; }
	}

	/// <summary>
	/// A control of the layout: a label (its text) or a band (a data member and controls).
	/// </summary>
	public class XRControl : IDataContainer
	{
		public string Name { get; set; }

		public string Text { get; set; }

		public string DataMember { get; set; }

		public object DataSource { get; set; }

		public IList Controls { get; } = new List<XRControl>();

		internal static XRControl Read(XElement element)
		{
			var control = new XRControl
			{
				Name = (string)element.Attribute("Name"),
				Text = (string)element.Attribute("Text"),
				DataMember = (string)element.Attribute("DataMember"),
			};
			foreach (var child in element.Elements("Band").Concat(element.Elements("Label")))
			{
				control.Controls.Add(Read(child));
			}
			return control;
		}

		internal XElement Write(string name)
		{
			return new XElement(name,
				Name == null ? null : new XAttribute("Name", Name),
				Text == null ? null : new XAttribute("Text", Text),
				DataMember == null ? null : new XAttribute("DataMember", DataMember),
				Controls.Cast<XRControl>().Select(c => c.Write(c.Controls.Count > 0 || c.DataMember != null ? "Band" : "Label")));
		}

		// The lines of the control for one row of its data (null outside a band).
		internal void Render(DataRow row, DataSet dataSet, List<string> lines)
		{
			var table = !string.IsNullOrEmpty(DataMember) ? (DataSource as DataSet ?? dataSet)?.Tables[DataMember] : null;
			var rows = table != null ? table.Rows.Cast<DataRow>().ToArray() : new[] { row };
			foreach (var current in rows)
			{
				if (Text != null)
				{
					lines.Add(Fill(Text, current));
				}
				foreach (XRControl control in Controls)
				{
					control.Render(current, dataSet, lines);
				}
			}
		}

		private static string Fill(string text, DataRow row)
		{
			return Regex.Replace(text, @"\[([^\]]+)\]", m =>
				row != null && row.Table.Columns.Contains(m.Groups[1].Value) ? Convert.ToString(row[m.Groups[1].Value]) : string.Empty);
		}
	}

	public class CalculatedField
	{
		public string Name { get; set; }

		public string DataMember { get; set; }

		public object DataSource { get; set; }
	}

	public class FormattingRule
	{
		public string Name { get; set; }

		public object DataSource { get; set; }
	}

	public class XtraReport : IReport, IDisposable
	{
		private List<string> _document;

		public XtraReport()
		{
			PrintingSystem = new PrintingSystem(this);
		}

		/// <summary>
		/// The report's top band: the controls of the layout.
		/// </summary>
		public XRControl Band { get; private set; } = new XRControl();

		public ParameterCollection Parameters { get; } = new ParameterCollection();

		public List<CalculatedField> CalculatedFields { get; } = new List<CalculatedField>();

		public List<FormattingRule> FormattingRuleSheet { get; } = new List<FormattingRule>();

		public string[] ScriptReferences => (ScriptReferencesString ?? string.Empty).Split(new[] { "\r\n", "\n", ";" }, StringSplitOptions.RemoveEmptyEntries);

		public string ScriptReferencesString { get; set; }

		public bool RequestParameters { get; set; } = true;

		public ExportOptions ExportOptions { get; } = new ExportOptions();

		public PrintingSystem PrintingSystem { get; }

		public event EventHandler ParametersRequestBeforeShow;

		public event EventHandler ParametersRequestSubmit;

		/// <summary>
		/// The loadState argument is ignored and the layout is always read, unlike DevExpress,
		/// where false creates the report without restoring the saved state.
		/// </summary>
		public static XtraReport FromFile(string path, bool loadState)
		{
			var root = XDocument.Load(path).Root;
			var report = new XtraReport { ScriptReferencesString = (string)root.Attribute("ScriptReferences") };
			report.Band = XRControl.Read(root);
			foreach (var parameter in root.Elements("Parameter"))
			{
				report.Parameters.Add(new Parameter
				{
					Name = (string)parameter.Attribute("Name"),
					Visible = (bool?)parameter.Attribute("Visible") ?? true,
					LookUpSettings = (bool?)parameter.Attribute("DynamicList") == true ? new DynamicListLookUpSettings { DataMember = (string)parameter.Attribute("DataMember") } : null,
				});
			}
			report.CalculatedFields.AddRange(root.Elements("CalculatedField").Select(f => new CalculatedField { Name = (string)f.Attribute("Name"), DataMember = (string)f.Attribute("DataMember") }));
			report.FormattingRuleSheet.AddRange(root.Elements("FormattingRule").Select(f => new FormattingRule { Name = (string)f.Attribute("Name") }));
			return report;
		}

		public void SaveLayout(string path)
		{
			var root = Band.Write("XtraReport");
			root.Add(ScriptReferencesString == null ? null : new XAttribute("ScriptReferences", ScriptReferencesString));
			root.Add(Parameters.Select(p => new XElement("Parameter", new XAttribute("Name", p.Name ?? string.Empty), new XAttribute("Visible", p.Visible),
				p.LookUpSettings is DynamicListLookUpSettings list ? new object[] { new XAttribute("DynamicList", true), new XAttribute("DataMember", list.DataMember ?? string.Empty) } : null)));
			root.Add(CalculatedFields.Select(f => new XElement("CalculatedField", new XAttribute("Name", f.Name ?? string.Empty), new XAttribute("DataMember", f.DataMember ?? string.Empty))));
			root.Add(FormattingRuleSheet.Select(f => new XElement("FormattingRule", new XAttribute("Name", f.Name ?? string.Empty))));
			new XDocument(root).Save(path);
		}

		/// <summary>
		/// Makes the document: asks for the parameters first when the report has visible ones and
		/// asks for them (the request's events are raised), then fills the bands.
		/// </summary>
		public void CreateDocument(bool buildPagesInBackground)
		{
			if (RequestParameters && Parameters.Any(p => p.Visible))
			{
				ParametersRequestBeforeShow?.Invoke(this, EventArgs.Empty);
				ParametersRequestSubmit?.Invoke(this, EventArgs.Empty);
			}

			var lines = new List<string>();
			// The buildPagesInBackground argument is ignored and the lines are always rendered at
			// once on the calling thread, unlike DevExpress, where true builds the pages in the
			// background.
			Band.Render(null, Band.DataSource as DataSet, lines);
			_document = lines;
		}

		internal IReadOnlyList<string> Document
		{
			get
			{
				if (_document == null)
				{
					CreateDocument(false);
				}
				return _document;
			}
		}

		public void ExportToText(string path) => File.WriteAllLines(path, Document);

		public void ExportToCsv(string path) => File.WriteAllLines(path, Document.Select(l => "\"" + l.Replace("\"", "\"\"") + "\""));

		public void ExportToHtml(string path) =>
			File.WriteAllText(path, "<html><body>" + string.Concat(Document.Select(l => "<p>" + System.Net.WebUtility.HtmlEncode(l) + "</p>")) + "</body></html>");

		public void ExportToRtf(string path) => ExportToRtf(path, new RtfExportOptions());

		/// <summary>
		/// The options are ignored and one flat RTF text is written, unlike DevExpress, where
		/// ExportMode chooses between a single file and a page-by-page file.
		/// </summary>
		public void ExportToRtf(string path, RtfExportOptions options)
		{
			var rtf = new StringBuilder(@"{\rtf1\ansi\deff0{\fonttbl{\f0 Arial;}}");
			foreach (var line in Document)
			{
				foreach (var c in line)
				{
					rtf.Append(c == '\\' || c == '{' || c == '}' ? "\\" + c : c > 127 ? $"\\u{(short)c}?" : c.ToString());
				}
				rtf.Append(@"\par ");
			}
			File.WriteAllText(path, rtf.Append('}').ToString());
		}

		/// <summary>
		/// PDF and Excel documents are not made by the stand-in.
		/// </summary>
		public void ExportToPdf(string path) => throw new NotSupportedException("PDF export");

		public void ExportToXls(string path) => throw new NotSupportedException("XLS export");

		public void ExportToXlsx(string path) => throw new NotSupportedException("XLSX export");

		public void Dispose()
		{
		}
	}
}

namespace DevExpress.XtraReports.Parameters
{
	public class LookUpSettings
	{
		public object DataSource { get; set; }

		public string DataMember { get; set; }
	}

	public class DynamicListLookUpSettings : LookUpSettings
	{
	}

	public class Parameter
	{
		public string Name { get; set; }

		public bool Visible { get; set; } = true;

		public LookUpSettings LookUpSettings { get; set; }
	}

	public class ParameterCollection : List<Parameter>
	{
	}
}

namespace DevExpress.XtraPrinting
{
	public enum RtfExportMode
	{
		SingleFilePageByPage,
		SingleFile,
	}

	public class RtfExportOptions
	{
		public RtfExportMode ExportMode { get; set; }
	}

	public class PdfExportOptions
	{
		public bool ConvertImagesToJpeg { get; set; } = true;

		public bool Compressed { get; set; } = true;
	}

	public class ExportOptions
	{
		public PdfExportOptions Pdf { get; } = new PdfExportOptions();
	}

	/// <summary>
	/// The report's document; saved (the .prnx of a report) as the document's lines in XML.
	/// </summary>
	public class PrintingSystem
	{
		private readonly DevExpress.XtraReports.UI.XtraReport _report;

		internal PrintingSystem(DevExpress.XtraReports.UI.XtraReport report)
		{
			_report = report;
		}

		public void SaveDocument(string path)
		{
			new XDocument(new XElement("Document", _report.Document.Select(l => new XElement("Line", l)))).Save(path);
		}
	}
}
