/*
 * Carries one flag, SessionKeepAlive, which is left out of the serialized form when it is false.
 */
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class ServerSystemInfo
    {
        #region Свойства

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual bool SessionKeepAlive
        {
            get;
            set;
        }

        #endregion
    }
}
