/*
 * Template for a paragraph with placeholders. Its PathNode children name the values to substitute,
 * and Create produces the copy that receives the filled text.
 */
using System.Xml;
using SelroLia.Reporting.Odt.DocumentNodes;

namespace SelroLia.Reporting.Odt.TemplateNodes
{
    internal class ParagraphTemplateNode : NodeBase
    {
        public ParagraphTemplateNode(IDocumentNode documentNode) : base(documentNode)
        {
        }

        public override void Accept(Visitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// The clone goes at the end of the original's parent, so copies appear in visit order
        /// after all originals, which FillDocument removes later.
        /// </summary>
        public override IDocumentNode Create()
        {
            XmlNode clone = DocumentNode.XmlNode.CloneNode(true);
            DocumentNode.XmlNode.ParentNode.AppendChild(clone);
            return new ParagraphNodeAdapter(clone);
        }
    }
}
