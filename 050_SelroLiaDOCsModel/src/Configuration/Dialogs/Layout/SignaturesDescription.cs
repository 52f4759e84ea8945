using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Описание группы элементов управления, содержащий информацию о подписях объекта.
    /// </summary>
    public class SignaturesDescription : ItemDescription
    {
        /// <summary>
        /// Тэг списка подписей в xml-описании размещения элементов управления.
        /// </summary>
        public const string SignaturesString = "Signatures";

        /// <summary>
        /// Строка тэга "только для чтения".
        /// </summary>
        public const string ReadOnlyStatusString = "ReadOnlyStatus";


        /// <summary>
        /// Подобно CheckBox, но с отображением состояния объекта.
        /// </summary>
        public bool ReadOnlyStatus { get; set; }

        /// <summary>
        /// Получает новый общий XElement-элемент.
        /// </summary>
        /// <returns>XElement-элемент.</returns>
        protected override XElement GetXmlElementInstance()
        {
            // The Type attribute "Signatures" is what ties a saved control element to this
            // description.
            return new XElement(ControlString, new XAttribute(TypeString, SignaturesString));
        }

        /// <summary>
        /// Копирует настройки из другого описания.
        /// </summary>
        /// <param name="description">Описание элемента управления, из которого следует скопировать настройки.</param>
        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);
            // If the source is some other kind of description, only the base settings are copied
            // and ReadOnlyStatus stays as it was.
            if (!(description is SignaturesDescription signaturesDescription))
                return;
            ReadOnlyStatus = signaturesDescription.ReadOnlyStatus;
        }
    }
}
