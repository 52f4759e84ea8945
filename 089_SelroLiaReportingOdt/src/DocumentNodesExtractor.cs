/*
 * Expands one XML container, such as a document body or a table cell, against a set of source
 * objects. Its direct paragraph and table children are wrapped as numbered document nodes and
 * parsed into a template tree. The tree is visited once per source object, so the visitor writes
 * the filled output. The template elements are then removed, and for each header marked Hide the
 * first row of its created table is dropped. Visitor handles tables by running a new extractor on
 * each cell, so this work runs recursively.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SelroLia.Reporting.Odt.DocumentNodes;
using SelroLia.Reporting.Odt.TemplateNodes;

namespace SelroLia.Reporting.Odt
{
    internal class DocumentNodesExtractor
    {
        private readonly XmlNode _xmlNode;
        private readonly ICollection<ISourceObject> _sourceObjects;

        public DocumentNodesExtractor(XmlNode xmlNode, ICollection<ISourceObject> sourceObjects)
        {
            _xmlNode = xmlNode;
            _sourceObjects = sourceObjects;
        }

        public void FillDocument()
        {
            Parser parser = new Parser();
            var visitor = new Visitor();

            IList<IDocumentNode> documentNodes = new List<IDocumentNode>();
            // Number counts every element child, not only the wrapped ones, so for children p,
            // section, table the two wrapped nodes get 0 and 2.
            int number = 0;
            foreach (XmlElement element in _xmlNode.ChildNodes.OfType<XmlElement>())
            {
                IDocumentNode node = null;
                // Matching is by substring of the qualified name, so any element whose name
                // contains these prefixes is wrapped; other elements are skipped but still advance
                // the number.
                if (element.Name.Contains("text:p"))
                {
                    node = new ParagraphNodeAdapter(element);
                }
                else if (element.Name.Contains("table:table"))
                {
                    node = new TableNodeAdapter(element);
                }

                if (node != null)
                {
                    node.Number = number;
                    documentNodes.Add(node);
                }

                number++;
            }

            ITemplateNode documentTemplate = parser.Parse(documentNodes);
            documentTemplate.XmlNode = _xmlNode;

            foreach (ISourceObject obj in _sourceObjects)
            {
                FillTree(documentTemplate, visitor, obj);
            }

            // Removal waits until all source objects have been visited, because the visitor reads
            // each template paragraph's text through its document node.
            foreach (IDocumentNode node in documentNodes)
            {
                _xmlNode.RemoveChild(node.XmlNode);
            }

            List<ITemplateNode> nodesEndWhenHideTableHeader = new List<ITemplateNode>();
            // Go through all table headers to remove the first table row if Hide is true
            Queue<ITemplateNode> templateNodes = new Queue<ITemplateNode>();
            templateNodes.Enqueue(documentTemplate);
            while (templateNodes.Count > 0)
            {
                var node = templateNodes.Dequeue();
                if (node is TableHeaderNode tableHeaderNode && tableHeaderNode.Hide)
                    nodesEndWhenHideTableHeader.Add(tableHeaderNode);

                foreach (ITemplateNode childNode in node.Nodes)
                {
                    templateNodes.Enqueue(childNode);
                }
            }

            // Removes only the first row of each created header table; a header never created has
            // a null instance node and is skipped.
            foreach (TableHeaderNode tableHeaderTemplateNode in nodesEndWhenHideTableHeader.OfType<TableHeaderNode>())
            {
                // DocumentInstanceNode holds only the instance set by the latest header visit, so
                // only that table loses its first row.
                if (tableHeaderTemplateNode.DocumentInstanceNode == null)
                    continue;
                XmlNode rowForRemove = (from n in tableHeaderTemplateNode.DocumentInstanceNode.XmlNode.ChildNodes.OfType<XmlNode>()
                                        where n.Name.Contains("table:table-row")
                                        select n).FirstOrDefault();
                if (rowForRemove != null)
                    tableHeaderTemplateNode.DocumentInstanceNode.XmlNode.RemoveChild(rowForRemove);

            }
        }

        /// <summary>
        /// Sets the source object only on the root's direct children; the visitor passes it down to
        /// nested nodes as it visits them.
        /// </summary>
        private void FillTree(ITemplateNode tree, Visitor visitor, ISourceObject sourceObject)
        {
            for (int i = 0; i < tree.Nodes.Count; i++)
            {
                tree.Nodes[i].SourceObject = sourceObject;
                tree.Nodes[i].Accept(visitor);
            }
        }
    }
}
