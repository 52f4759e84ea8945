using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Configuration.Configurations.WebConfigurationStructure
{
    /// <summary>
    /// Элемент списка ссылок.
    /// </summary>
    [Serializable]
    [XmlInclude(typeof(MenuLinkGroup)),
     XmlInclude(typeof(ReferenceCatalogFolderGroup)),
     XmlInclude(typeof(ReferenceLink)),
     XmlInclude(typeof(HyperLink)),
     XmlInclude(typeof(SystemWindowLink)),
     XmlInclude(typeof(WorkingPageLink))]
    public class MenuLinkGroup : ICloneable
    {
        public MenuLinkGroup()
            : this(false)
        { }

        /// <summary>
        /// Children are created here with this group as owner, so every group has a non-null
        /// collection.
        /// </summary>
        public MenuLinkGroup(bool isRoot)
        {
            _children = new LinkGroupCollection(this);

            SourceText = string.Empty;
            Address = string.Empty;
            IsRoot = isRoot;
            ShowFooter = true;
            ShowHeader = true;
        }

        /// <summary>
        /// Копирующий конструктор.
        /// </summary>
        /// <param name="source">Копируемый экземпляр.</param>
        public MenuLinkGroup(MenuLinkGroup source)
        {
            this.Address = source.Address;
            this.Configuration = source.Configuration;
            this.IsRoot = source.IsRoot;
            this.SourceText = source.SourceText;
            // The copy keeps the source's Parent, but when it is added to a collection Parent is
            // replaced by that collection's owner.
            this.Parent = source.Parent;
            this.Icon = source.Icon;
            this.HideNavigationMenu = source.HideNavigationMenu;
            this.ShowFooter = source.ShowFooter;
            this.ShowHeader = source.ShowHeader;
            this.Theme = source.Theme;
            // Children are deep-copied, so changes to the copy's tree do not affect the source.
            _children = source.Children.Clone();
        }

        private WebConfiguration _configuration;
        /// <summary>
        /// Конфигурация web узла.
        /// </summary>
        [XmlIgnore]
        public WebConfiguration Configuration
        {
            // Only the top of a tree holds its own configuration; every descendant reads it from
            // the root through Parent.
            get
            {
                if (Parent != null)
                    return Parent.Configuration;
                else
                    return _configuration;
            }
            // On an item that has a parent the assignment is ignored, so the configuration must be
            // set on the root.
            set
            {
                if (Parent == null) _configuration = value;
            }
        }

        /// <summary>
        /// Является ли этот элемент корневым?
        /// </summary>
        [XmlIgnore]
        public bool IsRoot { get; set; }

        /// <summary>
        /// Заголовок ссылки.  Исходное значение.  Сохраняется в xml.
        /// </summary>
        [XmlAttribute("Text")]
        public string SourceText { get; set; }

        /// <summary>
        /// Заголовок ссылки.
        /// </summary>
        [XmlIgnore]
        public virtual string Text
        {
            get { return SourceText; }
            set { this.SourceText = value; }
        }

        /// <summary>
        /// Скрывать ли навигационное меню на открытом элементе?
        /// </summary>
        [XmlAttribute("HideNavigationMenu")]
        public bool HideNavigationMenu { get; set; }

        /// <summary>
        /// Показывать ли хедер?
        /// </summary>
        [XmlAttribute("ShowHeader")]
        public bool ShowHeader { get; set; }

        /// <summary>
        /// Показывать ли футер?
        /// </summary>
        [XmlAttribute("ShowFooter")]
        public bool ShowFooter { get; set; }

        private string _address;
        /// <summary>
        /// Адрес ссылки в GET параметре.
        /// </summary>
        [XmlAttribute("Address")]
        public string Address
        {
            get { return _address; }
            set { _address = value; }
        }

        private LinkGroupCollection _children;
        /// <summary>
        /// Список подэлементов этого элемента.
        /// </summary>
        [XmlArray("Children"),
         XmlArrayItem("MenuLinkGroup", typeof(MenuLinkGroup)),
         XmlArrayItem("ReferenceCatalogFolderGroup", typeof(ReferenceCatalogFolderGroup)),
         XmlArrayItem("ReferenceLink", typeof(ReferenceLink)),
         XmlArrayItem("HyperLink", typeof(HyperLink)),
         XmlArrayItem("SystemWindowLink", typeof(SystemWindowLink)),
         XmlArrayItem("WorkingPageLink", typeof(WorkingPageLink))]
        public LinkGroupCollection Children
        {
            get { return _children; }
        }

        /// <summary>
        /// Родительский элемент.
        /// </summary>
        [XmlIgnore]
        public MenuLinkGroup Parent { get; internal set; }

        /// <summary>
        /// Иконка.
        /// </summary>
        [XmlIgnore]
        public virtual IconImage Icon { get; set; }

        /// <summary>
        /// Есть ли подэлементы?
        /// </summary>
        [XmlIgnore]
        public bool HasChildren { get { return Children.Count > 0; } }

        /// <summary>
        /// Возвращает заголовок ссылки.
        /// </summary>
        /// <returns>Заголовок ссылки.</returns>
        public override string ToString()
        {
            return Text;
        }

        /// <summary>
        /// Сделать копию объекта.
        /// </summary>
        /// <returns>Копия объекта.</returns>
        public virtual MenuLinkGroup Clone()
        {
            return new MenuLinkGroup(this);
        }

        /// <summary>
        /// Может ли содержать подэлементы?
        /// </summary>
        public virtual bool CanContainChildren
        {
            get { return true; }
        }

        /// <summary>
        /// Получить полный адрес ссылки.
        /// </summary>
        public string GetFullAddress(string source = null)
        {
            // Builds a slash-separated path from this item's address and its ancestors' addresses,
            // stopping at a root or at an ancestor with no address; e.g. "docs" under "arch" gives
            // "arch/docs".
            var parent = this.Parent;
            var address = source ?? this.Address;
            // An item with no parent always returns its own Address, even when source is supplied.
            if (parent is null)
                return this.Address;
            while (parent != null)
            {
                if (string.IsNullOrEmpty(parent.Address) || parent.IsRoot)
                    break;
                address = $"{parent.Address}/{address}";
                parent = parent.Parent;
            }
            return address;
        }

        object ICloneable.Clone() => Clone();

        /// <summary>
        /// Добавляет дочерний элемент.
        /// </summary>
        /// <param name="group">Добавляемый элемент.</param>
        public void AddChild(MenuLinkGroup group)
        {
            // Setting Parent here is repeated by the collection's InsertItem, which also applies
            // the depth check.
            group.Parent = this;
            Children.Add(group);
        }

        /// <summary>
        /// Получает или задает тему сайта для открываемого элемента.
        /// </summary>
        [XmlAttribute("Theme")]
        public string Theme { get; set; }
    }
}
