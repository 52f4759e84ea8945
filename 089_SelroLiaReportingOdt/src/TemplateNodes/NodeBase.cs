/*
 * Base of all template nodes. It holds the document node a node came from, its children and
 * parent, and the source object bound before visiting. Create builds output XML, and Accept
 * dispatches to the matching Visitor overload.
 */
using System.Collections.Generic;
using System.Xml;
using SelroLia.Reporting.Odt.DocumentNodes;

namespace SelroLia.Reporting.Odt.TemplateNodes
{
    internal abstract class NodeBase : ITemplateNode
    {
        private IList<ITemplateNode> _nodes;

        public abstract IDocumentNode Create();
        public abstract void Accept(Visitor visitor);

        protected NodeBase(IDocumentNode documentNode)
        {
            DocumentNode = documentNode;
            _nodes = new List<ITemplateNode>();
        }

        public IDocumentNode DocumentNode { get; set; }
        public ITemplateNode Parent { get; set; }
        public string Text { get; set; }
        /// <summary>
        /// Set on the root by FillDocument and on a table header to its latest clone by Create.
        /// </summary>
        public XmlNode XmlNode { get; set; }
        public IList<ITemplateNode> Nodes => _nodes;
        public ISourceObject SourceObject { get; set; }

        /// <summary>
        /// Add also sets Parent, which Visitor walks upward to find the table header enclosing a
        /// row.
        /// </summary>
        public void Add(ITemplateNode node)
        {
            _nodes.Add(node);
            node.Parent = this;
        }
    }
}
