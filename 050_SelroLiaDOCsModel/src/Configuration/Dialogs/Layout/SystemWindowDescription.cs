using System;
using System.Xml.Linq;

namespace SelroLia.DOCs.Model.Configuration.Dialogs.Layout
{
    /// <summary>
    /// Описание элемента управления-документнго окна.
    /// </summary>
    public class SystemWindowDescription : ItemDescription
    {
        /// <summary>
        /// Тэг SelroLia.Application.SystemWindow в xml-описании размещения элементов управления
        /// </summary>
        public const string SystemWindowString = "SystemWindow";

        /// <summary>
        /// Тэг типа контейнера документов MDI.MdiControl в xml-описании размещения элементов управления.
        /// </summary>
        public const string MdiControlTypeString = "MdiControlType";

        /// <summary>
        /// Тэг, определяющий видимость колонтитул документных окон в xml-описании размещения элементов управления.
        /// </summary>
        public const string ShowHeaderString = "ShowHeader";

        /// <summary>
        /// Тэг имени настройки "Управление размещением некоторых элементов интерфейса системы" файла SelroLia.DOCs.CLIENT.cfg.
        /// </summary>
        public const string SettingNameString = "SettingName";

        /// <summary>
        /// Тэг, определяющий видимость рамки вокруг документных окон в xml-описании размещения элементов управления.
        /// </summary>
        public const string ShowBorderString = "ShowBorder";

        /// <summary>
        /// Тэг, определяющий видимость тулбара документных окон в xml-описании размещения элементов управления.
        /// </summary>
        public const string ShowToolbarString = "ShowToolbar";

        /// <summary>
        /// Тэг просмотра RSDN настроек документных окон в xml-описании размещения элементов управления.
        /// </summary>
        public const string SettingsViewIdString = "SettingsViewId";

        /// <summary>
        /// Получает новый общий XElement-элемент.
        /// </summary>
        /// <returns>XElement-элемент.</returns>
        protected override XElement GetXmlElementInstance()
        {
            return new XElement(ControlString, new XAttribute(TypeString, SystemWindowString));
        }

        /// <summary>
        /// Тип контейнера документов.
        /// </summary>
        public MdiType MdiControlType { get; set; }

        /// <summary>
        /// Отображать заголовок активной страницы.
        /// </summary>
        public bool ShowHeader { get; set; }

        /// <summary>
        /// Имя настройки "Управление размещением некоторых элементов интерфейса системы" файла SelroLia.DOCs.CLIENT.cfg.
        /// </summary>
        public string SettingName { get; set; }

        /// <summary>
        /// Отображать рамку вокруг документных окон.
        /// </summary>
        public bool ShowBorder { get; set; }

        /// <summary>
        /// Показывать панель инструментов.
        /// </summary>
        public bool ShowToolbar { get; set; }

        /// <summary>
        /// Идентификатор RSDN просмотра, содержащий настройки документных окон.
        /// </summary>
        public Guid SettingsViewId { get; set; }

        /// <summary>
        /// Контекст для определения, в каком месте отображается SystemWindow.
        /// </summary>
        public string UserContext { get; set; }

        /// <summary>
        /// Заполняет общие параметры.
        /// </summary>
        /// <param name="element">XElement-элемент.</param>
        protected override void FillXmlElement(XElement element)
        {
            base.FillXmlElement(element);

            // Each setting is written only when it differs from its default: Unknown (the unset
            // MdiType), false, an empty string or Guid.Empty. When one is missing on read, the property keeps its
            // current value, so reading into a fresh instance gives back those defaults.
            if (MdiControlType != MdiType.Unknown)
                element.Add(new XElement(MdiControlTypeString, MdiControlType));
            if (ShowHeader)
                element.Add(new XElement(ShowHeaderString, ShowHeader));
            if (!String.IsNullOrEmpty(SettingName))
                element.Add(new XElement(SettingNameString, SettingName));
            if (ShowBorder)
                element.Add(new XElement(ShowBorderString, ShowBorder));
            if (ShowToolbar)
                element.Add(new XElement(ShowToolbarString, ShowToolbar));
            if (SettingsViewId != Guid.Empty)
                element.Add(new XElement(SettingsViewIdString, SettingsViewId));
            if (!String.IsNullOrEmpty(UserContext))
                element.Add(new XElement("UserContext", UserContext));
        }

        /// <summary>
        /// Читает описание.
        /// </summary>
        /// <param name="element">XML-элемент.</param>
        protected internal override void ReadXmlElement(XElement element)
        {
            base.ReadXmlElement(element);

            // The order of child elements does not matter. Unknown names are ignored, and if a
            // name appears twice, the last occurrence wins.
            foreach (var subElement in element.Elements())
            {
                switch (subElement.Name.LocalName)
                {
                    case MdiControlTypeString:
                    {
                        MdiType value;
                        // Enum.TryParse is case-sensitive and also accepts numeric text. Text that
                        // does not parse leaves MdiControlType unchanged.
                        if (Enum.TryParse(subElement.Value, out value))
                            MdiControlType = value;
                        break;
                    }
                    case ShowHeaderString:
                    {
                        bool value;
                        if (bool.TryParse(subElement.Value, out value))
                            ShowHeader = value;
                        break;
                    }
                    case SettingNameString:
                    {
                        // String settings are taken as they are, so an empty element sets an empty
                        // string rather than null.
                        SettingName = subElement.Value;
                        break;
                    }
                    case ShowBorderString:
                    {
                        bool value;
                        if (bool.TryParse(subElement.Value, out value))
                            ShowBorder = value;
                        break;
                    }
                    case ShowToolbarString:
                    {
                        bool value;
                        if (bool.TryParse(subElement.Value, out value))
                            ShowToolbar = value;
                        break;
                    }
                    case SettingsViewIdString:
                    {
                        Guid value;
                        if (Guid.TryParse(subElement.Value, out value))
                            SettingsViewId = value;
                        break;
                    }
                    // This tag is a literal that is repeated in FillXmlElement. The two places
                    // have to be kept in step.
                    case "UserContext":
                    {
                        UserContext = subElement.Value;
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

            // The base settings are always copied. The window-specific settings are copied only
            // when the source is of the same type.
            if (!(description is SystemWindowDescription systemWindowDescription))
                return;

            MdiControlType = systemWindowDescription.MdiControlType;
            ShowHeader = systemWindowDescription.ShowHeader;
            SettingName = systemWindowDescription.SettingName;
            ShowBorder = systemWindowDescription.ShowBorder;
            ShowToolbar = systemWindowDescription.ShowToolbar;
            SettingsViewId = systemWindowDescription.SettingsViewId;
            UserContext = systemWindowDescription.UserContext;
        }
    }
}
