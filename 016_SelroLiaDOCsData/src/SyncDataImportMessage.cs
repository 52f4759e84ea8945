/*
 * Adds options for a synchronized import to DataImportMessage: the master server's Guid and
 * description, a whitelist switch with its reference Guids, and check-in, unlock and version
 * settings. The members start at Order 200, so in the contract they come after the base members.
 * As everywhere here, false, null and empty Guid values are left out.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class SyncDataImportMessage : DataImportMessage
    {
        #region Свойства

        [DataMember(Order = 200, EmitDefaultValue = false)]
        public virtual Guid MasterDataServer
        {
            get;
            set;
        }

        [DataMember(Order = 201, EmitDefaultValue = false)]
        public virtual string MasterServerDescription
        {
            get;
            set;
        }

        [DataMember(Order = 202, EmitDefaultValue = false)]
        public virtual bool UseMasterServerWhiteList
        {
            get;
            set;
        }

        /// <summary>
        /// The property is declared as an interface, so whatever sets it picks the concrete
        /// collection.
        /// </summary>
        [DataMember(Order = 203, EmitDefaultValue = false)]
        public virtual IReadOnlyCollection<Guid> MasterServerReferences
        {
            get;
            set;
        }

        [DataMember(Order = 204, EmitDefaultValue = false)]
        public virtual bool AutoCheckIn
        {
            get;
            set;
        }

        [DataMember(Order = 205, EmitDefaultValue = false)]
        public virtual string CheckInComment
        {
            get;
            set;
        }

        [DataMember(Order = 206, EmitDefaultValue = false)]
        public virtual bool SendVersionAndDates
        {
            get;
            set;
        }

        [DataMember(Order = 207, EmitDefaultValue = false)]
        public virtual bool AutoUnlock
        {
            get;
            set;
        }

        #endregion
    }
}
