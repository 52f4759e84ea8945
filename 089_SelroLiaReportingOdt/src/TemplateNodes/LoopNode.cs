/*
 * Template node for @foreach. The visitor reads Path, gets the collection and visits the children
 * once per element. The node has no document output of its own.
 */
using System;
using SelroLia.Reporting.Odt.DocumentNodes;

namespace SelroLia.Reporting.Odt.TemplateNodes
{
    internal class LoopNode : NodeBase
    {
        public LoopNode(IDocumentNode documentNode)
            : base(documentNode)
        {
        }

        public string Path { get; set; }
        public string Filter { get; set; }
        public string Sort { get; set; }

        public override void Accept(Visitor visitor)
        {
            visitor.Visit(this);
        }

        public override IDocumentNode Create()
        {
            // A loop has no XML of its own; only its children produce output.
            throw new NotSupportedException();
        }
    }
}
