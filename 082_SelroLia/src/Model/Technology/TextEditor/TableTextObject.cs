/*
 * Table node in the text tree whose Add saves Length before the base Add and restores it
 * afterward, so adding children never changes the table's Length.
 */
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.TextEditor
{
    public sealed class TableTextObject : TextObjectBase
    {
        public override void Add(TextObjectBase textObject)
        {
            var length = Length;
            base.Add(textObject);

            Length = length; 
        }

        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
