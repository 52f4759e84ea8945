/*
 * Text-tree node holding FullText and Name strings; Accept calls the visitor's Visit overload for
 * SymbolTextObject.
 */
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.TextEditor
{
    public class SymbolTextObject : TextObjectBase
    {
        public string FullText { get; set; }

        public string Name { get; set; }

        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
