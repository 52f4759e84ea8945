/*
 * XML ExcludedLink element: the id is written as the PSId attribute and the excluded link guids
 * are listed under Links.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelroLia.DOCs.DatabaseObjects.Export
{
    [XmlType("ExcludedLink")]
    public class ProductStructureExcludedLink
    {
        [XmlAttribute("PSId")]
        public int Id { get; set; }

        [XmlArray("Links")]
        public List<Guid> ExcludedLinks { get; set; }
    }
}
