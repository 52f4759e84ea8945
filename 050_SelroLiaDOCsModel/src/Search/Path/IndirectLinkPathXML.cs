using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Search.Path
{
    [XmlRoot(ElementName = "IndirectLinkPathXML", Namespace = "", IsNullable = false)]
    public class IndirectLinkPathXML
        : List<IndirectLinkPathItemXML>
    {
        /// <exclude/>
        [Obsolete]
        public IndirectLinkPathXML() { }
    }

    /// <summary>
    /// Older stored form of one path step, kept so that existing saved paths can still be read.
    /// </summary>
    [XmlRoot(ElementName = "IndirectLinkPathItemXML", Namespace = "", IsNullable = false)]
    public class IndirectLinkPathItemXML
    {
        /// <exclude/>
        [Obsolete]
        public IndirectLinkPathItemXML()
        {
            // These defaults match the DefaultValue attributes, so values equal to them are left
            // out of the XML and come back the same when read.
            this.Filter = "";
            this.IsReadOnly = true;
        }

        /// <summary>
        /// Выборка из данного элемента пути невозможна.
        /// </summary>
        [DefaultValue(true)]
        public bool IsReadOnly { get; set; }
        /// <summary>
        /// Выборка осуществляется по цепочке связей объекта на который ссылается данная связь,
        /// в связи с этим конечные объекты выборки могут не относится к потомкам родительских групп данной связи.
        /// </summary>
        [DefaultValue(false)]
        public bool IsSelectFromChilden { get; set; }
        /// <summary>
        /// Сериализованный фильтр для связи.
        /// </summary>
        [DefaultValue("")]
        public string Filter { get; set; }
        /// <summary>
        /// Уникальный идентификатор группы ссылки.
        /// </summary>
        public Guid ReferenceGuid { get; set; }
        /// <summary>
        /// Уникальный идентификатор группы связи.
        /// </summary>
        public Guid GroupGuid { get; set; }
    }
}
