/*
 * Word node that adds three tolerance strings, a base plus top and bottom values, and overrides
 * Accept so visitors get the ToleranceTextObject overload.
 */
using System;
using System.Xml.Serialization;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.TextEditor
{
    [Serializable]
    public sealed class ToleranceTextObject : WordTextObject
    {

        public String ToleranceBase { get; set; }

        public String TopValue { get; set; }

        public String BottomValue { get; set; }

        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
