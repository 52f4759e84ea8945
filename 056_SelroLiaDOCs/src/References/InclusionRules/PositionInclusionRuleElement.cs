/*
 * Keeps the position settings of an inclusion rule element, a Count path and the way the position
 * is obtained, as XML attributes. Each value is written only when it is set or differs from its
 * default. Reading keeps the current value when an attribute is absent or does not parse.
 */
using System.Xml;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.References.ManufacturePositions;

namespace SelroLia.DOCs.References.InclusionRules
{
    /// <summary>
    /// Элемент, содержащий параметры позиции.
    /// </summary>
    public class PositionInclusionRuleElement : InclusionRuleElement
    {
        /// <summary>
        /// Конструктор объекта.
        /// </summary>
        /// <param name="owner">Коллекция, содержащая текущий объект.</param>
        public PositionInclusionRuleElement(InclusionRuleElementsCollection owner) : 
            base(owner)
        {
            // Produce is the default, so WriteXml omits it and ReadXml leaves it in place when the
            // attribute is absent.
            PositionObtaining = ManufacturePositionObtainings.Produce;
        }

        /// <summary>
        /// Путь количества техпроцессов в составе операции.
        /// </summary>
        public ReferencePath Count { get; set; }

        /// <summary>
        /// Способ получения позиции.
        /// </summary>
        public ManufacturePositionObtainings PositionObtaining { get; set; }

        protected override void ReadXml(XmlReader reader)
        {
            string attribute = reader.GetAttribute("CountPath"); 
            ReferencePath path;
            // The path is parsed against the element's source group; text that fails to parse
            // leaves Count unchanged.
            if (!string.IsNullOrEmpty(attribute) && ReferencePath.TryParse(attribute, GetSourceGroup(), out path))
                Count = path;

            attribute = reader.GetAttribute("PositionObtaining");
            int positionObtaining;
            // The parsed integer is cast to the enumeration as is.
            if(!string.IsNullOrEmpty(attribute) && int.TryParse(attribute, out positionObtaining))
                PositionObtaining = (ManufacturePositionObtainings)positionObtaining;
        }

        protected override void WriteXml(XmlWriter writer)
        {
            if (Count != null)
                writer.WriteAttributeString("CountPath", Count.Serialize());

            if (PositionObtaining != ManufacturePositionObtainings.Produce)
                writer.WriteAttributeString("PositionObtaining", ((int)PositionObtaining).ToString());
        }
    }
}
