/*
 * Pairs a reference Guid with a LoadSettingsFilter in one contract. An empty Guid or a null filter
 * is left out when the message is serialized.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class SyncMasterServerReferenceMessage
    {
        #region Свойства

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual Guid Reference
        {
            get;
            set;
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual DOCs.Data.Search.LoadSettingsFilter Filter
        {
            get;
            set;
        }

        #endregion
    }
}
