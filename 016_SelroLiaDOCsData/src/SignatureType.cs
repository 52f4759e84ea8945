/*
 * Describes a signature type with a key, name and description. The user access kind and the list
 * of user Guids travel only in the data contract and are excluded from XML.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace SelroLia.DOCs.Data;

#pragma warning disable CS1591 // Без комментария XML для открытого видимого типа или члена

[DataContract]
[DebuggerDisplay("SignatureType: Name: {Name}; Key: {Key.ToString()}")]
public class SignatureType
{
    public SignatureType()
    {
        // Key and UsersList start non-null, so a new instance has an empty user list rather than
        // none.
        Key = new GuidKey();
        UsersList = new List<Guid>();
    }

    [DataMember(Order = 1, EmitDefaultValue = false)]
    public virtual GuidKey Key { get; set; }

    [DataMember(Order = 2, EmitDefaultValue = false)]
    [XmlAttribute]
    public virtual string Name { get; set; }

    [DataMember(Order = 3, EmitDefaultValue = false)]
    [DefaultValue("")]
    [XmlAttribute]
    public virtual string Description { get; set; }

    [DataMember(Order = 4, EmitDefaultValue = false)]
    [XmlIgnore]
    public virtual ItemListUseType UsersAccessType { get; set; }

    [DataMember(Order = 5, EmitDefaultValue = false)]
    [XmlIgnore]
    public virtual List<Guid> UsersList { get; set; }
}
