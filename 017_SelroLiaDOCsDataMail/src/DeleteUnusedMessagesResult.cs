/*
 * Carries the outcome of a request that deletes unused messages: two integer lists, one headed
 * NotLoaded and one headed Deleted.
 */
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class DeleteUnusedMessagesResult : RequestResult
    {
        [DataMember(Order = 100, EmitDefaultValue = false)]
        public virtual List<Int32> NotLoaded { get; set; }

        [DataMember(Order = 101, EmitDefaultValue = false)]
        public virtual List<Int32> Deleted { get; set; }
    }
}
