/*
 * Plain text node with no members of its own; Accept calls the visitor's Visit overload for
 * TextObject.
 */
using System;
using System.Xml.Serialization;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.TextEditor
{
    [Serializable]
    public sealed class TextObject : TextObjectBase
    {
        public override void Accept(IMarkdownObjectsVisitor visitor)
        {
            visitor.Visit(this);
        }
    }
}
