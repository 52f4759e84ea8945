/*
 * Base of the serializable text tree. Each node has a Value, an Index, a Length, a Parent link and
 * a list of child nodes, and Accept lets a visitor dispatch on the concrete node type. The
 * XmlInclude list names the derived types so XmlSerializer can write and read them where
 * TextObjectBase is the declared type.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.TextEditor
{
    [Serializable]
    [XmlInclude(typeof(SpecialTableTextObject))]
    [XmlInclude(typeof(NewLineTextObject))]
    [XmlInclude(typeof(WordTextObject))]
    [XmlInclude(typeof(ToleranceTextObject))]
    [XmlInclude(typeof(ParagraphTextObject))]
    [XmlInclude(typeof(ImageTextObject))]
    [XmlInclude(typeof(TableTextObject))]
    [XmlInclude(typeof(TextObject))]
    [XmlInclude(typeof(CadSymbolObject))]
    [XmlInclude(typeof(FormulaObject))]
    [XmlInclude(typeof(ParameterTextObject))]
    [XmlInclude(typeof(HyperLinkTextObject))]
    [XmlInclude(typeof(SymbolTextObject))]
    [XmlInclude(typeof(OptionalTextObject))]
    [XmlInclude(typeof(ColumnTextObject))]
    public abstract class TextObjectBase
    {
        [XmlAttribute]
        public string Value { get; set; }

        [XmlAttribute]
        public int Index { get; set; }

        [XmlAttribute]
        public int Length { get; set; }

        /// <summary>
        /// Not serialized. Only Add sets it, so children added straight to TextObjects keep a null
        /// Parent.
        /// </summary>
        [XmlIgnore]
        public TextObjectBase Parent { get; set; }

        public List<TextObjectBase> TextObjects => _textObjects;

        private List<TextObjectBase> _textObjects = new List<TextObjectBase>();

        public virtual void Add(TextObjectBase textObject)
        {
            _textObjects.Add(textObject);
            textObject.Parent = this;
        }

        public abstract void Accept(IMarkdownObjectsVisitor visitor);
    }
}
