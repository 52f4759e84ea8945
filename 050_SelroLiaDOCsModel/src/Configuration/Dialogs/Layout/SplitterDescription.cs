using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Описание элемента управления-сплиттера.
    /// </summary>
    public class SplitterDescription : BaseItemDescription
    {
        /// <summary>
        /// Тэг сплиттера в xml-описании размещения элементов управления.
        /// </summary>
        public const string SplitterString = "Splitter";

        /// <summary>
        /// Строка, определяющая, что сплиттер является горизонтальным.
        /// </summary>
        public const string HorizontalString = "Horizontal";

        /// <summary>
        /// Сплиттер является горизонтальным.
        /// </summary>
        public bool Horizontal { get; set; }

        /// <summary>
        /// Получает новый общий XElement-элемент.
        /// </summary>
        /// <returns>XElement-элемент.</returns>
        protected override XElement GetXmlElementInstance()
        {
            // Unlike the other settings, Horizontal is stored as an attribute on the control
            // element, not as a child element. It is written even when it is false.
            return new XElement(
                ControlString,
                new XAttribute(TypeString, SplitterString),
                new XAttribute(HorizontalString, Horizontal));
        }

        /// <summary>
        /// Читает описание.
        /// </summary>
        /// <param name="element">XML-элемент.</param>
        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            // Horizontal is looked for among attributes because it is written as one. A child
            // element named Horizontal would not be picked up, and a value that fails to parse
            // leaves the property unchanged.
            foreach (var attribute in element.Attributes())
            {
                switch (attribute.Name.LocalName)
                {
                    case HorizontalString:
                        {
                            bool value;
                            if (bool.TryParse(attribute.Value, out value))
                                Horizontal = value;
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// Копирует настройки из другого описания.
        /// </summary>
        /// <param name="description">Описание элемента управления, из которого следует скопировать настройки.</param>
        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            if (!(description is SplitterDescription splitterDescription))
                return;

            Horizontal = splitterDescription.Horizontal;
        }
    }
}
