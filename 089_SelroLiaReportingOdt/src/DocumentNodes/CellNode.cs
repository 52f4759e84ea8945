/*
 * Wraps one XML node as a table cell and exposes it read-only.
 */
using System.Xml;

namespace SelroLia.Reporting.Odt.DocumentNodes
{
	internal class CellNode
	{
		private readonly XmlNode _xmlNode;

		public CellNode(XmlNode xmlNode)
		{
			_xmlNode = xmlNode;
		}

		public XmlNode XmlNode => _xmlNode;
	}
}
