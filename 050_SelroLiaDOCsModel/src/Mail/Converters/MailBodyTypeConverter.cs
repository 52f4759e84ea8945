using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

using HtmlAgilityPack;

namespace SelroLia.DOCs.Model.Mail.Converters
{
	/// <summary>
	/// The converters of mail bodies, one for each body type. A body goes from one type to another
	/// through a XAML flow document of paragraphs (the text of the body, one paragraph a line or
	/// block).
	/// </summary>
	public static class MailBodyTypeConverter
	{
		private static readonly Dictionary<MailBodyType, Converter> _converters = new Dictionary<MailBodyType, Converter>
		{
			{ MailBodyType.Text, new TextConverter() },
			{ MailBodyType.Rtf, new RtfConverter() },
			{ MailBodyType.Html, new HtmlConverter() },
		};

		/// <summary>
		/// The converter of the body type, or null.
		/// </summary>
		public static Converter Conveter(MailBodyType bodyType)
		{
			return _converters.TryGetValue(bodyType, out var converter) ? converter : null;
		}

		/// <summary>
		/// The body of the item in the given type.
		/// </summary>
		public static ConvertResponse Convert(MailItem item, MailBodyType to)
		{
			if (item == null)
				throw new ArgumentNullException(nameof(item));

			return new ConvertRequest(item.Body, item.BodyType, to).Execute(item);
		}

		private static readonly XNamespace XamlNamespace = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";

		/// <summary>
		/// A flow document with a paragraph for each of the lines.
		/// </summary>
		private static string ToFlowDocument(IEnumerable<string> lines)
		{
			return new XElement(XamlNamespace + "FlowDocument",
				lines.Select(line => new XElement(XamlNamespace + "Paragraph", line))).ToString(SaveOptions.DisableFormatting);
		}

		/// <summary>
		/// The text of each paragraph of a flow document.
		/// </summary>
		private static List<string> FromFlowDocument(string xaml)
		{
			if (string.IsNullOrEmpty(xaml))
				return new List<string>();

			return XElement.Parse(xaml).Descendants().Where(e => e.Name.LocalName == "Paragraph").Select(e => e.Value).ToList();
		}

		private static string[] SplitLines(string text)
		{
			return text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
		}

		private sealed class TextConverter : Converter
		{
			protected override string ToXaml(string body) => ToFlowDocument(SplitLines(body));

			protected override string FromXaml(string xamlBody) => string.Join(Environment.NewLine, FromFlowDocument(xamlBody));

			public override string GetEmpty() => string.Empty;
		}

		/// <summary>
		/// RTF is read and written by the rich text box of Windows Forms.
		/// </summary>
		private sealed class RtfConverter : Converter
		{
			protected override string ToXaml(string body)
			{
				using (var box = new System.Windows.Forms.RichTextBox { Rtf = body })
					return ToFlowDocument(box.Lines);
			}

			protected override string FromXaml(string xamlBody)
			{
				using (var box = new System.Windows.Forms.RichTextBox { Lines = FromFlowDocument(xamlBody).ToArray() })
					return box.Rtf;
			}

			public override string GetEmpty() => @"{\rtf1}";
		}

		/// <summary>
		/// Each block of the HTML (paragraph, division, heading, list item, table row, line break)
		/// is one paragraph.
		/// </summary>
		private sealed class HtmlConverter : Converter
		{
			private static readonly HashSet<string> BlockNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
			{
				"p", "div", "br", "li", "tr", "h1", "h2", "h3", "h4", "h5", "h6", "pre", "blockquote", "table", "ul", "ol",
			};

			protected override string ToXaml(string body)
			{
				var document = new HtmlDocument();
				document.LoadHtml(body);

				var root = document.DocumentNode.SelectSingleNode("//body") ?? document.DocumentNode;
				var lines = new List<string>();
				var line = new StringBuilder();

				void Flush()
				{
					lines.Add(WebUtility.HtmlDecode(line.ToString()).Trim());
					line.Clear();
				}

				void Walk(HtmlNode node)
				{
					foreach (var child in node.ChildNodes)
					{
						if (child.NodeType == HtmlNodeType.Text)
						{
							line.Append(child.InnerText);
						}
						else if (child.NodeType == HtmlNodeType.Element && child.Name != "script" && child.Name != "style" && child.Name != "head")
						{
							var isBlock = BlockNames.Contains(child.Name);
							if (isBlock && line.Length > 0)
								Flush();

							Walk(child);

							if (isBlock && (line.Length > 0 || child.Name.Equals("br", StringComparison.OrdinalIgnoreCase)))
								Flush();
						}
					}
				}

				Walk(root);
				if (line.Length > 0)
					Flush();

				return ToFlowDocument(lines);
			}

			protected override string FromXaml(string xamlBody)
			{
				var html = new StringBuilder("<html><body>");
				foreach (var paragraph in FromFlowDocument(xamlBody))
					html.Append("<p>").Append(WebUtility.HtmlEncode(paragraph)).Append("</p>");

				return html.Append("</body></html>").ToString();
			}

			public override string GetEmpty() => "<html><body></body></html>";
		}
	}
}
