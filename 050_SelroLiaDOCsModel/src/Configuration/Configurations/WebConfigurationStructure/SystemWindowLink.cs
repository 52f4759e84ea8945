using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Structure;

namespace SelroLia.DOCs.Model.Configuration.Configurations.WebConfigurationStructure
{
    /// <summary>
    /// Элемент списка ссылок для указания системных окон по умолчанию
    /// </summary>
    [Serializable]
    public sealed class SystemWindowLink : MenuLink
    {
        /// <summary>
        /// System window links have no catalog object behind them, so the title is only the stored
        /// text.
        /// </summary>
        public SystemWindowLink()
            : base()
        { }

        public SystemWindowLink(bool isRoot)
            : base(isRoot)
        { }

        /// <summary>
        /// Конструктор объекта системного окна web клиента
        /// </summary>
        /// <param name="DesktopType">тип системного окна</param>
        /// <param name="config">конфигурация</param>
        public SystemWindowLink(MdiType DesktopType, WebConfiguration config)
        {
            // Configuration is set before the link has a parent, which is when the setter takes
            // effect.
            this.WindowType = DesktopType;
            this.Configuration = config;
        }

        /// <summary>
        /// Копирующий конструктор
        /// </summary>
        /// <param name="source">Копируемый экземпляр</param>
        public SystemWindowLink(SystemWindowLink source)
            : base(source)
        {
            // OpenType, flags and children are copied by the MenuLink copy constructor.
            this.WindowType = source.WindowType;
        }

        /// <summary>
        /// Заголовок ссылки
        /// </summary>
        [XmlIgnore]
        public override string Text
        {
            get { return SourceText; }
            set { this.SourceText = value; }
        }

        /// <summary>
        /// Тип системного окна
        /// </summary>
        [XmlAttribute("WindowType")]
        public MdiType WindowType { get; set; }

        /// <summary>
        /// Может ли содержать подэлементы?
        /// </summary>
        public override bool CanContainChildren
        {
            get { return false; }
        }

        /// <summary>
        /// Сделать копию объекта
        /// </summary>
        /// <returns>Копия объекта</returns>
        public override MenuLinkGroup Clone()
        {
            return new SystemWindowLink(this);
        }
    }
}
