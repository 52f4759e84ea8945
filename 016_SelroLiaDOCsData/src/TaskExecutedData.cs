/*
 * Records the outcome of one task run: the task Guid, whether it succeeded, the time of the run
 * and the result text. The only constructor sets all four values. DataContractSerializer does not
 * run constructors, so the lack of a parameterless one does not block deserialization. A false
 * Success is not written, because of EmitDefaultValue.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data
{
    [DataContract]
    public class TaskExecutedData
    {
        public TaskExecutedData(
            Guid guid,
            bool success,
            DateTime executeTime,
            string result)
        {
            Guid = guid;
            Success = success;
            ExecuteTime = executeTime;
            Result = result;
        }

        #region Свойства

        [DataMember(Order = 1, EmitDefaultValue = false)]
        public virtual Guid Guid
        {
            get;
            set;
        }

        [DataMember(Order = 2, EmitDefaultValue = false)]
        public virtual bool Success
        {
            get;
            set;
        }

        [DataMember(Order = 3, EmitDefaultValue = false)]
        public virtual DateTime ExecuteTime
        {
            get;
            set;
        }

        [DataMember(Order = 4, EmitDefaultValue = false)]
        public virtual string Result
        {
            get;
            set;
        }

        #endregion
    }
}
