using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Common.FullTextSearch
{
    /// <summary>
    /// User name and password for basic authentication on the Elasticsearch server.
    /// </summary>
    [Serializable]
    [DataContract]
    public class BasicAuthenticationCredentials
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        [XmlAttribute("userName")]
        public virtual string UserName { get; set; } = string.Empty;

        [DataMember(Order = 2, EmitDefaultValue = false)]
        [XmlAttribute("password")]
        public virtual string Password { get; set; } = string.Empty;
    }
}
