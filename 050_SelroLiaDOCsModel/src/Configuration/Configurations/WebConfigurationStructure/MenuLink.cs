using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Configuration.Configurations.WebConfigurationStructure
{
    /// <summary>
    /// Абстрактный класс для создания ссылок в разделах и справочниках
    /// </summary>
    [Serializable]
    public abstract class MenuLink : MenuLinkGroup
    {
        public MenuLink()
            : base()
        { }

        /// <summary>
        /// A root link always opens in the current window; see OpenType.
        /// </summary>
        public MenuLink(bool isRoot)
            : base(isRoot)
        {
            _openType = LinkOpenType.CurrentWindow;
        }

        /// <summary>
        /// Копирующий конструктор
        /// </summary>
        /// <param name="source">Копируемый экземпляр</param>
        public MenuLink(MenuLink source)
            : base(source)
        {
            // Copying through the property keeps the current-window rule for root links.
            this.OpenType = source.OpenType;
        }

        /// <summary>
        /// Тип открытия связанных с этой ссылкой элементов.
        /// </summary>
        [XmlAttribute("OpenType")]
        public LinkOpenType OpenType
        {
            // For a root item the stored value is ignored on read and never overwritten on write.
            get { return IsRoot ? LinkOpenType.CurrentWindow : _openType; }
            set { if (!IsRoot) _openType = value; }
        }
        private LinkOpenType _openType;
    }
}
