namespace SelroLia.DOCs.Model.Configuration.ControlSettings
{
    using System;
    using System.ComponentModel;

    using SelroLia.DOCs.Model.Search;

    /// <summary>
    /// Представляет данные заполнения для элемента с функциональностью выбора объекта из справочника
    /// </summary>
    /// <seealso cref="RepositoryIdEditItemXMLData"/>
    /// <seealso cref="RepositoryGuidEditItemXMLData"/>
    public abstract class RepositoryBaseEditItemXMLData : SelroliaRepositoryItemXMLData
    {
        /// <summary>
        /// An empty GUID means no reference type has been chosen yet. Filter stays null until it is
        /// set.
        /// </summary>
        public RepositoryBaseEditItemXMLData()
        {
            this.ReferenceGuid = Guid.Empty;
        }

        /// <summary>
        /// Возвращает или задает значение, определяющее тип объекта допустимый к выбору
        /// </summary>
        [DefaultValue("")]
        public Guid ReferenceGuid { get; set; }

        /// <summary>
        /// Gets or sets an <see cref="Search.Filter"/> instance
        /// </summary>
        [DefaultValue(null)]
        public Filter Filter { get; set; }
    }
}
