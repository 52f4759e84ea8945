/*
 * Leaf holding one placeholder path in Text. The paragraph visitor reads Text directly, so this
 * node is neither visited nor created.
 */
using System;
using SelroLia.Reporting.Odt.DocumentNodes;

namespace SelroLia.Reporting.Odt.TemplateNodes
{
    internal class PathNode : NodeBase
    {
        public PathNode(IDocumentNode documentNode):base(documentNode)
        {
        }

        public override void Accept(Visitor visitor)
        {
            throw new NotSupportedException();
        }

        public override IDocumentNode Create()
        {
            throw new NotSupportedException();
        }
    }
}
