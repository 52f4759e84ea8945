/*
 * Marks @merge. Visiting it switches the visitor into merge mode, where later table headers reuse
 * their existing table instance.
 */
using System;
using SelroLia.Reporting.Odt.DocumentNodes;

namespace SelroLia.Reporting.Odt.TemplateNodes
{
    internal class MergeNode : NodeBase
    {
        public MergeNode(IDocumentNode documentNode):base(documentNode)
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
