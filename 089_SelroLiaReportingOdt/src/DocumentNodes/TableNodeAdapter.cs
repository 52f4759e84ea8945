/*
 * Adapts an XML table element to ITableNode and collects its rows in a list that starts empty.
 */
using System.Collections.Generic;
using System.Xml;

namespace SelroLia.Reporting.Odt.DocumentNodes
{
	internal class TableNodeAdapter : ITableNode
	{
		private readonly XmlNode _xmlNode;

		public TableNodeAdapter(XmlNode xmlNode)
		{
			_xmlNode = xmlNode;
			Rows = new List<RowNode>();
		}

		public int Number { get; set; }

		public XmlNode XmlNode => _xmlNode;

		public string GetText()
		{
			// Returns a fixed marker and never reads any cell text.
			return "@table";
		}

		public IList<RowNode> Rows { get; }

		public void AddRow(RowNode row)
		{
			Rows.Add(row);
		}
	}
}
