/*
 * Adapts an XML paragraph element to IParagraphNode, flattening its children into plain text on
 * read and replacing them all on SetText.
 */
using System.Linq;
using System.Text;
using System.Xml;

namespace SelroLia.Reporting.Odt.DocumentNodes
{
	internal class ParagraphNodeAdapter : IParagraphNode
	{
		private readonly XmlNode _xmlNode;

		public ParagraphNodeAdapter(XmlNode xmlNode)
		{
			_xmlNode = xmlNode;
		}

		public int Number { get; set; }

		public XmlNode XmlNode => _xmlNode;

		public string GetText()
		{
			var sb = new StringBuilder();

			sb.Append(XmlNode.Value);

			foreach (var childNode in XmlNode.ChildNodes.OfType<XmlNode>())
			{
				// The span test must come first because "text:span" also contains "text:s"; an
				// element's own Value is null, so other elements add nothing.
				if (childNode.Name.Contains("text:span"))
					sb.Append(childNode.InnerText);
				else if (childNode.Name.Contains("text:s"))
					sb.Append(' ');
				else
					sb.Append(childNode.Value);
			}

			return sb.ToString();
		}

		public void SetText(string text)
		{
			XmlNode.InnerText = text;
		}
	}
}
