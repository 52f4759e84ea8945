/*
 * Template for @th. Each visit creates a copy of the table that follows rows are appended into.
 * Hide tells FillDocument to drop the first row of that copy.
 */
using System.Xml;
using SelroLia.Reporting.Odt.DocumentNodes;

namespace SelroLia.Reporting.Odt.TemplateNodes
{
    internal class TableHeaderNode : NodeBase
    {
        public TableHeaderNode(IDocumentNode documentNode) : base(documentNode)
        {
        }

        /// <summary>
        /// Latest table copy made by Create; in merge mode the visitor keeps reusing the first one.
        /// </summary>
        public IDocumentNode DocumentInstanceNode { get; set; }
        public bool Hide { get; set; }

        public override void Accept(Visitor visitor)
        {
            visitor.Visit(this);
        }

        public override IDocumentNode Create()
        {
            XmlNode clone = DocumentNode.XmlNode.CloneNode(true);
            // The clone is also stored in XmlNode.
            XmlNode = clone;
            DocumentNode.XmlNode.ParentNode.AppendChild(clone);
            return new TableNodeAdapter(clone);
        }
    }
}
