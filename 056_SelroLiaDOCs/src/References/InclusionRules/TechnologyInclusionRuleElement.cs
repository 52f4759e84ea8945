using System.Xml;
using SelroLia.DOCs.Model.References;
using SelroLia.DOCs.Model.Search.Path;
using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.References.InclusionRules
{
    /// <summary>
    /// Элемент, содержащий параметры технологии.
    /// </summary>
    public class TechnologyInclusionRuleElement : InclusionRuleElement
    {
        /// <summary>
        /// Конструктор объекта.
        /// </summary>
        /// <param name="owner">Коллекция, содержащая текущий объект.</param>
        public TechnologyInclusionRuleElement(InclusionRuleElementsCollection owner) : 
            base(owner)
        {
            // Default group 1 is not written to XML and is restored by this constructor on read.
            Group = 1;
        }

        /// <summary>
        /// Группа нумерации технологических переходов в составе операции. По умолчанию равно 1.
        /// </summary>
        public int Group { get; set; }

        protected override void ReadXml(XmlReader reader)
        {
            string attribute = reader.GetAttribute("Group");
            int group;
            if (!string.IsNullOrEmpty(attribute) && int.TryParse(attribute, out group))
                Group = group;
        }

        protected override void WriteXml(XmlWriter writer)
        {
            if(Group != 1)
                writer.WriteAttributeString("Group", Group.ToString());
        }
    }
}
