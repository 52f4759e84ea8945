using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Описание элемента управления-разделителя.
    /// </summary>
    public class SeparatorDescription : BaseItemDescription
    {
        /// <summary>
        /// Тэг разделителя в xml-описании размещения элементов управления.
        /// </summary>
        public const string SeparatorString = "Separator";

        /// <summary>
        /// Строка тэга скрытия разделителя.
        /// </summary>
        public const string HiddenString = "Hidden";
        
        /// <summary>
        /// Получает новый общий XElement-элемент.
        /// </summary>
        /// <returns>XElement-элемент.</returns>
        protected override XElement GetXmlElementInstance()
        {
            // Every control description shares the Control tag; only the Type attribute identifies
            // the kind of control, so this value has to stay "Separator" for saved layouts to keep
            // matching this class.
            return new XElement(ControlString, new XAttribute(TypeString, SeparatorString));
        }

        /// <summary>
        /// Скрыт.
        /// </summary>
        public bool Hidden { get; set; }

        /// <summary>
        /// Заполняет общие параметры.
        /// </summary>
        /// <param name="element">XElement-элемент.</param>
        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);
            
            // Hidden is always written, including when it is false, so the saved element always
            // carries an explicit value. LINQ to XML writes it as "true" or "false", which
            // bool.TryParse reads back.
            element.Add(new XElement(HiddenString, Hidden));
        }

        /// <summary>
        /// Читает описание.
        /// </summary>
        /// <param name="element">XML-элемент.</param>
        protected internal override void ReadXmlElement(XElement element)
        {
            // A null element leaves this description unchanged instead of passing null to the base
            // reader.
            if (element == null)
                return;

            base.ReadXmlElement(element);

            foreach (var subElement in element.Elements())
            {
                switch (subElement.Name.LocalName)
                {
                    case HiddenString:
                        {
                            bool value = false;
                            // If the text cannot be parsed, Hidden keeps its current value rather
                            // than being reset to false.
                            if (bool.TryParse(subElement.Value, out value))
                                Hidden = value;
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

            // The base settings are copied from any description. Hidden is copied only when the
            // source is also a separator.
            if (!(description is SeparatorDescription separatorDescription))
                return;

            Hidden = separatorDescription.Hidden;
        }
    }
}
