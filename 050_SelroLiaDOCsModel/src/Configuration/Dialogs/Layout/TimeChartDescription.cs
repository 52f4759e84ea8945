using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Описание элемента управления "Упр. диаграмма Ганта".
    /// </summary>
    public class TimeChartDescription : ItemDescription
    {
        internal const string TimeChartString = "TimeChart";

        /// <summary>
        /// Строка для сохранения значения <see cref="ShowCreateObjectCommand"/>.
        /// </summary>
        public const string ShowCreateObjectCommandString = "ShowCreateObjectCommand";

        /// <summary>
        /// Получает новый общий XElement-элемент.
        /// </summary>
        /// <returns>XElement-элемент.</returns>
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, TimeChartString));
        }

        /// <summary>
        /// Настройки "Упр. диаграмма Ганта".
        /// </summary>
        public string ChartSettings { get; set; }

        /// <summary>
        /// Группа синхронизации.
        /// </summary>
        /// <remarks>
        /// Все элементы управления "Упр. диаграмма Ганта" одного объекта или окна, используещие одну и ту же группу синхронизации, будут синхронизироваться между собой:
        /// если изменить масштаб (или границы графика работ, выделить объекты и т.д.) на одной диаграмме, то соответствующие изменения произойдут и на других.
        /// </remarks>
        public string SynchronizationGroup { get; set; }

        /// <summary>
        /// Универсальные переменные, отображаемые на графике проекта.
        /// </summary>
        public string SharedUniversalVariablesXml { get; set; }

        /// <summary>
        /// Добавлять ли созданные объекты в диаграмму (<see langword="true"/>, если да, и <see langword="false"/> если нет).
        /// </summary>
        public bool ShowCreateObjectCommand { get; set; } = true;

        /// <summary>
        /// Заполняет общие параметры.
        /// </summary>
        /// <param name="element">XElement-элемент.</param>
        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            // Judging by the validator's name, a string that is null, empty or whitespace is left
            // out of the XML.
            AddStringXmlElement(element, ChartSettings, "ChartSettings", DefaultStringIsNullOrWhiteSpaceValidator);
            AddStringXmlElement(element, SynchronizationGroup, "SynchronizationGroup", DefaultStringIsNullOrWhiteSpaceValidator);
            AddStringXmlElement(element, SharedUniversalVariablesXml, "SharedUniversalVariablesXml", DefaultStringIsNullOrWhiteSpaceValidator);

            // Only a false value is written, because true is the default. An element without this
            // tag therefore reads back as true.
            if (!ShowCreateObjectCommand)
                AddBooleanXmlElement(element, ShowCreateObjectCommand, ShowCreateObjectCommandString, false);
        }

        /// <summary>
        /// Читает описание.
        /// </summary>
        /// <param name="element">XML-элемент.</param>
        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            // A missing element sets these properties to null instead of keeping their previous
            // values. This differs from the loop-based readers in the other descriptions.
            ChartSettings = element.Element("ChartSettings")?.Value;
            SynchronizationGroup = element.Element("SynchronizationGroup")?.Value;
            SharedUniversalVariablesXml = element.Element("SharedUniversalVariablesXml")?.Value;

            // When the element is missing, TryParse gets null and fails, so
            // ShowCreateObjectCommand keeps its current value, which is true after construction.
            if (bool.TryParse(element.Element(ShowCreateObjectCommandString)?.Value, out var showCreateObjectCommand))
                ShowCreateObjectCommand = showCreateObjectCommand;
        }

        /// <summary>
        /// Копирует настройки из другого описания.
        /// </summary>
        /// <param name="description">Описание элемента управления, из которого следует скопировать настройки.</param>
        public override void CopyFrom(Description description)
        {
            base.CopyFrom(description);

            if (!(description is TimeChartDescription timeChartDescription))
                return;

            ChartSettings = timeChartDescription.ChartSettings;
            ShowCreateObjectCommand = timeChartDescription.ShowCreateObjectCommand;
            SynchronizationGroup = timeChartDescription.SynchronizationGroup;
            SharedUniversalVariablesXml = timeChartDescription.SharedUniversalVariablesXml;
        }
    }
}
