/*
 * Data-contract settings for reading mail items: paging by Count and Offset, a flag for including
 * the body, and optional item, object, user and filter selectors. MessageReaderSettings and
 * TaskReaderSettings are its known subtypes.
 */
using System;
using System.Runtime.Serialization;

using SelroLia.DOCs.Data.Search;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    [KnownType(typeof(MessageReaderSettings))]
    [KnownType(typeof(TaskReaderSettings))]
    public class MailItemReaderSettings
    {
        public MailItemReaderSettings()
        {
        }

        /// <summary>
        /// Zero Count and Offset and a false ReadBody are omitted and deserialize to the same
        /// defaults.
        /// </summary>
        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual int Count { get; set; }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual int Offset { get; set; }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual bool ReadBody { get; set; }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual int ItemId { get; set; }

        [DataMember(Order = 5, EmitDefaultValue = false)]
        public virtual ObjectKey Object { get; set; }

        [DataMember(Order = 6, EmitDefaultValue = false)]
        public virtual int UserId { get; set; }

        [DataMember(Order = 7, EmitDefaultValue = false)]
        public virtual LoadSettingsFilter Filter { get; set; }
    }
}
