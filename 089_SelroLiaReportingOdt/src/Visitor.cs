/*
 * Applies a template tree to source objects, one node type at a time. Paragraph nodes create an
 * output paragraph with placeholders replaced by parameter values. Loop nodes repeat their
 * children for each object found at their path. Table nodes move their rows into the table of the
 * nearest enclosing header and fill each cell with a nested DocumentNodesExtractor. Once a merge
 * node has been visited, headers reuse their existing table instead of creating a new one.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Strings = SelroLia.DOCs.Resources.Strings;
using SelroLia.Reporting.Odt.DocumentNodes;
using SelroLia.Reporting.Odt.TemplateNodes;

namespace SelroLia.Reporting.Odt
{
    internal class Visitor
    {
        /// <summary>
        /// Never reset, so merge stays on for the rest of this visitor's life; FillDocument creates
        /// one visitor per call.
        /// </summary>
        private bool _mergeMode = false;

        public void Visit(ParagraphTemplateNode node)
        {
            string text = node.DocumentNode.GetText();
            foreach (ITemplateNode subNode in node.Nodes)
            {
                string value = node.SourceObject.GetParameterValue(subNode.Text);
                // Each child's Text is a path, and every {path} occurrence of it is replaced
                // throughout the paragraph text.
                text = text.Replace("{" + subNode.Text + "}", value);
            }
            IParagraphNode paragraphNode = (IParagraphNode)node.Create();
            paragraphNode.SetText(text);
        }

        public void Visit(LoopNode node)
        {
            IEnumerable<ISourceObject> objects = node.SourceObject.GetObjects(node.Path);
            foreach (ISourceObject sourceObject in objects)
            {
                foreach (ITemplateNode subNode in node.Nodes)
                {
                    subNode.SourceObject = sourceObject;
                    subNode.Accept(this);
                }
            }
        }

        public void Visit(OperatorsListNode operatorsListNode)
        {
            foreach (ITemplateNode node in operatorsListNode.Nodes)
            {
                node.SourceObject = operatorsListNode.SourceObject;
                node.Accept(this);
            }
        }

        public void Visit(TableHeaderNode tableHeaderNode)
        {
            // Outside merge mode each visit creates a new table; in merge mode, later visits
            // append rows to the first one.
            if (!_mergeMode || tableHeaderNode.DocumentInstanceNode == null)
            {
                tableHeaderNode.DocumentInstanceNode = tableHeaderNode.Create();
            }
            foreach (ITemplateNode subNode in tableHeaderNode.Nodes)
            {
                subNode.SourceObject = tableHeaderNode.SourceObject;
                subNode.Accept(this);
            }
        }

        public void Visit(TableNode node)
        {
            // ToList fixes the set of rows before they are appended elsewhere, because appending
            // moves each row out of the created table.
            IEnumerable<XmlNode> rowNodes = ((ITableNode)node.Create())
                .XmlNode
                .ChildNodes
                .OfType<XmlNode>()
                .Where(n => n.Name.Contains("table:table-row"))
                .ToList();

            ITemplateNode tableHeaderNode = node.Parent;

            while (tableHeaderNode != null)
            {
                if (tableHeaderNode is TableHeaderNode)
                    break;
                tableHeaderNode = tableHeaderNode.Parent;
            }

            if (tableHeaderNode == null)
            {
                throw new System.InvalidOperationException(Strings.Messages.OdtGeneratorTableHeaderIsMissing);
            }

            foreach (XmlNode rowNode in rowNodes)
            {
                // With no header instance, the rows stay in the created table and their cells are
                // not filled.
                if (((TableHeaderNode) tableHeaderNode).DocumentInstanceNode != null)
                {
                    ((TableHeaderNode) tableHeaderNode).DocumentInstanceNode.XmlNode.AppendChild(rowNode);
                    var dataRowNodes = rowNode.ChildNodes.OfType<XmlNode>().Where(n => n.Name.Contains("table:table-cell"));
                    foreach (var dataRowNode in dataRowNodes)
                    {
                        // Each cell is expanded as its own template container, using only the
                        // current source object.
                        DocumentNodesExtractor dataRowCellExtractor = new DocumentNodesExtractor(dataRowNode, new List<ISourceObject>{node.SourceObject});
                        dataRowCellExtractor.FillDocument();
                    }
                }
            }
        }

        public void Visit(MergeNode mergeNode)
        {
            _mergeMode = true;
        }

    }
}
