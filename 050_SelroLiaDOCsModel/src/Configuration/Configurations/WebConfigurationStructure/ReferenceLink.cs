/*
 * Menu link to a single reference, stored in XML by its Guid and resolved lazily through the
 * configuration's connection. It cannot contain children. It carries a default search filter, a
 * view type and a flag to hide the reference text and icon. Its title falls back to the reference
 * name when no text of its own is stored.
 */
using System;
using System.Xml.Serialization;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Model.Macros;
using SelroLia.DOCs.Model.Search;

namespace SelroLia.DOCs.Model.Configuration.Configurations.WebConfigurationStructure
{
    /// <summary>
    /// Элемент списка ссылок для указания справочника
    /// </summary>
    [Serializable]
    public sealed class ReferenceLink : MenuLink
    {
        public ReferenceLink()
            : base()
        { }

        public ReferenceLink(bool isRoot)
            : base(isRoot)
        { }

        /// <summary>
        /// Копирующий конструктор
        /// </summary>
        /// <param name="source">Копируемый экземпляр</param>
        public ReferenceLink(ReferenceLink source)
            : base(source)
        {
            // The cached reference is not copied, so the copy resolves it again from ReferenceGuid
            // on first access.
            this.ReferenceGuid = source.ReferenceGuid;
            this.Filter = source.Filter;
            this.ViewType = source.ViewType;
            this.HideReferenceTextAndIcon = source.HideReferenceTextAndIcon;
        }

        /// <summary>
        /// Заголовок ссылки
        /// </summary>
        [XmlIgnore]
        public override string Text
        {
            // An empty SourceText ties the title to the reference name, so it follows later
            // renames; setting the name itself stores empty for that reason.
            get { return (string.IsNullOrEmpty(this.SourceText) && this.Reference != null) ? this.Reference.Name : this.SourceText; }
            set
            {
                if (this.Reference != null && value == this.Reference.Name)
                    this.SourceText = string.Empty;
                else
                    this.SourceText = value;
            }
        }

        /// <summary>
        /// Глобальный уникальный идентификатор справочника
        /// </summary>
        [XmlAttribute("Reference")]
        public Guid ReferenceGuid { get; set; }

        private ReferenceInfo _reference;
        /// <summary>
        /// Справочник
        /// </summary>
        [XmlIgnore]
        public ReferenceInfo Reference
        {
            get
            {
                // The catalog lookup repeats on each read while it returns null, and it needs a
                // Configuration reachable through this item or its parents.
                if (_reference == null)
                    _reference = this.Configuration.Connection.ReferenceCatalog.Find(ReferenceGuid);

                return _reference;
            }
            set
            {
                // The value must not be null, since its Guid becomes ReferenceGuid, which is what
                // gets serialized.
                _reference = value;
                ReferenceGuid = _reference.Guid;
            }
        }

        /// <summary>
        /// Условие поиска по умолчанию
        /// </summary>
        [XmlElement("Filter")]
        public Filter Filter { get; set; }

        /// <summary>
        /// Тип представления объектов справочника
        /// </summary>
        [XmlAttribute("ViewType", Namespace = "SelroLia.DOCs.Model.Configuration.Configurations.WebConfigurationStructure")]
        public ReferenceViewType ViewType { get; set; }

        /// <summary>
        /// Может ли содержать подэлементы?
        /// </summary>
        public override bool CanContainChildren
        {
            // Marks this link as a leaf in the menu tree.
            get { return false; }
        }

        [XmlAttribute("HideReferenceTextAndIcon")]
        public bool HideReferenceTextAndIcon { get; set; }

        /// <summary>
        /// Сделать копию объекта
        /// </summary>
        /// <returns>Копия объекта</returns>
        public override MenuLinkGroup Clone()
        {
            return new ReferenceLink(this);
        }

    }
}
