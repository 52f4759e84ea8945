using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Элемент управления, связанный с параметром объекта. Хранит идентификатор параметра.
    /// </summary>
    /// <remarks>
    /// Written from its callers: LayoutDescriptionParser reads a Control of type "Parameter" into
    /// it, and HierarchyParameterDescription, LinkParameterDescription and
    /// ObjectInstanceParameterDescription derive from it with their own type attribute.
    /// </remarks>
    public class ParameterDescription : ItemDescription
    {
        public const string ParameterString = "Parameter";

        /// <summary>
        /// XML-элемент ParameterGuid.
        /// </summary>
        public const string ParameterGuidString = "ParameterGuid";

        /// <summary>
        /// Идентификатор параметра; пустой, если параметр не задан.
        /// </summary>
        public Guid Parameter { get; set; }

        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, ParameterString));
        }

        /// <summary>
        /// An empty identifier is not written, so it reads back as empty.
        /// </summary>
        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            AddGuidXmlElement(element, Parameter, ParameterGuidString, Guid.Empty);
        }

        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            foreach (XElement item in element.Elements())
            {
                if (item.Name.LocalName == ParameterGuidString && Guid.TryParse(item.Value, out Guid parameter))
                {
                    Parameter = parameter;
                }
            }
        }

        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            if (description is ParameterDescription parameterDescription)
            {
                Parameter = parameterDescription.Parameter;
            }
        }
    }
}
