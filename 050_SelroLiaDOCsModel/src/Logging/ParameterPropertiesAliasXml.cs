/*
 * XML record of one parameter alias: the alias text, a comment and four GuidKeyElement keys. Every
 * property starts non-null, with empty strings and fresh key elements, so an element missing from
 * the XML leaves a usable default.
 */
using System;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Model.Logging
{
    [Serializable]
    [XmlRoot("ParameterProperties")]
    public class ParameterPropertiesAliasXml
    {
        public string Alias { get; set; } = string.Empty;

        public GuidKeyElement Key { get; set; } = new GuidKeyElement();

        public GuidKeyElement ParameterKey { get; set; } = new GuidKeyElement();
        
        public GuidKeyElement GroupKey { get; set; } = new GuidKeyElement();

        public GuidKeyElement ClassKey { get; set; } = new GuidKeyElement();

        public string Comment { get; set; } = string.Empty;

        internal ParameterPropertiesAliasXml()
        {
        }
    }
}
