/*
 * Serializable link from an object id to a group id: GroupId becomes an XML attribute and ObjectId
 * the element text, while Deleted travels only in the data contract and never in XML.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data;

#pragma warning disable CS1591 // Без комментария XML для открытого видимого типа или члена

[DataContract]
[XmlType("link")]
public class AnyReferenceLink
{
    public AnyReferenceLink()
    {
    }

    [DataMember(Order = 1, EmitDefaultValue = false)]
    [XmlAttribute]
    public virtual int GroupId { get; set; }

    [DataMember(Order = 2, EmitDefaultValue = false)]
    [XmlText]
    public virtual int ObjectId { get; set; }

    [DataMember(Order = 3, EmitDefaultValue = false)]
    [XmlIgnore]
    public virtual bool Deleted { get; set; }
}
