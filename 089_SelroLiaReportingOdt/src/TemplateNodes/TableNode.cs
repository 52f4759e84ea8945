/*
 * Template for @tr; the visitor moves the rows of a copy of this table into the enclosing header's
 * table instance.
 */
using System.Xml;
using SelroLia.Reporting.Odt.DocumentNodes;

namespace SelroLia.Reporting.Odt.TemplateNodes
{
    internal class TableNode : NodeBase
    {
        public TableNode(IDocumentNode documentNode) : base(documentNode)
        {
        }

        public override void Accept(Visitor visitor)
        {
            visitor.Visit(this);
        }

        public override IDocumentNode Create()
        {
            // Unlike the other nodes, the clone is not inserted into the document; only its rows
            // are moved out of it.
            return new TableNodeAdapter(DocumentNode.XmlNode.CloneNode(true));
        }
    }
}
