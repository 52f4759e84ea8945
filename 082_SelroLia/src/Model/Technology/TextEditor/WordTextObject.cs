/*
 * Word node of the text tree. It is left unsealed so ToleranceTextObject can extend it, and Accept
 * targets the WordTextObject overload.
 */
using System;
using System.Xml.Serialization;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.TextEditor
{
    [Serializable]
    public class WordTextObject : TextObjectBase
    {
        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
