/*
 * Carries two optional values, ProcessGuid and ActionTypeName. An empty Guid or a null name is
 * left out of the serialized form.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class ServerTaskLoadSettings
    {
        public ServerTaskLoadSettings()
        {
        }

        #region Свойства

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual Guid ProcessGuid
        {
            get;
            set;
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual string ActionTypeName
        {
            get;
            set;
        }

        #endregion
    }
}
