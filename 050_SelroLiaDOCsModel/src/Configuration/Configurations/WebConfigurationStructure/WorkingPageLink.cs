using System;
using System.Linq;
using System.Xml.Serialization;

using SelroLia.DOCs.Model.Configuration.WorkingPages;

namespace SelroLia.DOCs.Model.Configuration.Configurations.WebConfigurationStructure
{
    /// <summary>
    /// Элемент списка ссылок для работы со страницами (создания отчетов, печати документов и др.)
    /// </summary>
    [Serializable]
    public sealed class WorkingPageLink : MenuLink
    {
        public WorkingPageLink()
            : base()
        { }

        public WorkingPageLink(bool isRoot)
            : base(isRoot)
        { }

        /// <summary>
        /// Копирующий конструктор 
        /// </summary>
        /// <param name="source">Копируемый экземпляр</param>
        public WorkingPageLink(WorkingPageLink source)
            : base()
        {
            this.WorkingPageGuid = source.WorkingPageGuid;
            this.HideNavigationMenu = source.HideNavigationMenu;
            this.Address = source.Address;
            this.SourceText = source.SourceText;
            this.OpenType = source.OpenType;
        }

        /// <summary>
        /// Заголовок ссылки
        /// </summary>
        [XmlIgnore]
        public override string Text
        {
            // An empty stored title falls back to the work page name; a title equal to that name
            // is stored as empty.
            get { return (string.IsNullOrEmpty(this.SourceText) && this.WorkingPage != null) ? this.WorkingPage.Name : SourceText; }
            set
            {
                if (this.WorkingPage != null && value == WorkingPage.Name)
                    this.SourceText = string.Empty;
                else
                    this.SourceText = value;
            }
        }

        /// <summary>
        /// Глобальный уникальный идентификатор страницы с логикой для работы в web клиенте
        /// </summary>
        [XmlAttribute("WorkingPageGuid")]
        public Guid WorkingPageGuid { get; set; }

        private WorkingPage _workingPage;
        /// <summary>
        /// Страница с логикой для работы в web клиенте
        /// </summary>
        [XmlIgnore]
        public WorkingPage WorkingPage
        {
            get 
            {
                // Found by GUID among the web pages for the connection; a missing page gives null
                // and is searched again on the next read.
                if (_workingPage == null)
                    _workingPage = WorkingPageManager.GetWebPages(this.Configuration.Connection).FirstOrDefault(pg => pg.Guid == this.WorkingPageGuid);
                return _workingPage;
            }
            set
            {
                _workingPage = value;
                WorkingPageGuid = _workingPage.Guid;
            }
        }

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
            return new WorkingPageLink(this);
        }

    }
}
