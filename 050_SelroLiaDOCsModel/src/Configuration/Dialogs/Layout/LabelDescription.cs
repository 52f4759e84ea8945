/*
 * Describes a text label control. It adds a Formula string and a WordWrap flag to the shared item
 * fields. Both are appended after the base XML fields, read back by child element name and carried
 * over by CopyFrom.
 */
using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    public class LabelDescription : ItemDescription
    {
        public const String LabelString = "Label";
        public const string FormulaString = "Formula";
        public const string WordWrapString = "WordWrap";
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, LabelString));
        }

        public String Formula { get; set; }

        /// <summary>
        /// Переносить текст контрола на новую строку
        /// </summary>
        public Boolean WordWrap { get; set; }

        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);
            // Formula goes through the base string helper with the null-or-whitespace validator.
            // WordWrap goes through the boolean helper, with false passed alongside it.
            AddStringXmlElement(element, Formula, FormulaString, DefaultStringIsNullOrWhiteSpaceValidator);
            AddBooleanXmlElement(element, WordWrap, WordWrapString, false);
        }

        protected internal override void ReadXmlElement(XElement element)
        {
            // The base levels read their elements first. Each child is then checked for these two
            // names, and all other names are ignored.
            base.ReadXmlElement(element);
            var xmlElements = element.Elements();
            foreach (var xmlElement in xmlElements)
            {
                String name = xmlElement.Name.LocalName;
                switch (name)
                {
                    case FormulaString:
                        // The formula is taken as raw text with no validation on read.
                        Formula = xmlElement.Value;
                        break;

                    case WordWrapString:
                        // WordWrap text that does not parse as a boolean leaves the current value.
                        if (bool.TryParse(xmlElement.Value, out var value))
                            WordWrap = value;
                        break;

                    default:
                        break;
                }
            }
        }

        /// <inheritdoc />
        public override void CopyFrom(Description description)
        {
            // Shared fields are copied first. A source that is not a label stops after them.
            base.CopyFrom(description);

            var labelDescription = description as LabelDescription;
            if (labelDescription == null)
                return;
            
            this.Formula = labelDescription.Formula;
            this.WordWrap = labelDescription.WordWrap;
        }
    }
}
