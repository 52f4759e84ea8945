/*
 * A MailSearchField subtype whose IsExtended is always true and which adds serialized details for
 * XML-typed fields: a data type flag plus field type, element path and attribute name strings.
 */
using System;
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class ExtendedMailSearchField : MailSearchField
    {
        public override Boolean IsExtended
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// False and null values of these members are left out of the serialized data.
        /// </summary>
        [DataMember(Order = 300, EmitDefaultValue = false)]
        public virtual bool IsXmlDataType { get; set; }

        [DataMember(Order = 301, EmitDefaultValue = false)]
        public virtual string XQuery_FieldType { get; set; }

        [DataMember(Order = 302, EmitDefaultValue = false)]
        public virtual string XQuery_ElementPath { get; set; }

        [DataMember(Order = 303, EmitDefaultValue = false)]
        public virtual string XQuery_AttributeName { get; set; }
    }
}
