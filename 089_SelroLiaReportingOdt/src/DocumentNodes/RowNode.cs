/*
 * Holds one table row's XML node and an ordered list of its cells, which starts empty and grows
 * through AddCell.
 */
using System.Collections.Generic;
using System.Xml;

namespace SelroLia.Reporting.Odt.DocumentNodes
{
	internal class RowNode
	{
		private readonly XmlNode _xmlNode;

		public RowNode(XmlNode xmlNode)
		{
			_xmlNode = xmlNode;
			Cells = new List<CellNode>();
		}

		public XmlNode XmlNode => _xmlNode;

		public IList<CellNode> Cells { get; }

		public void AddCell(CellNode cell)
		{
			Cells.Add(cell);
		}
	}
}
