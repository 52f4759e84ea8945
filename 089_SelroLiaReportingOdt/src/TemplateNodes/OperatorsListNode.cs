/*
 * Groups a sequence of operators; visiting it binds its own source object to each child and visits
 * the children in order.
 */
using System;
using SelroLia.Reporting.Odt.DocumentNodes;

namespace SelroLia.Reporting.Odt.TemplateNodes
{
    internal class OperatorsListNode : NodeBase
    {
        public OperatorsListNode(IDocumentNode documentNode) : base(documentNode)
        {
        }

        public override IDocumentNode Create()
        {
            throw new NotSupportedException();
        }

        public override void Accept(Visitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
