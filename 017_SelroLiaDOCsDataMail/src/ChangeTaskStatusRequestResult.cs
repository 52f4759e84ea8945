/*
 * Carries the outcome of changing a task's status (the new status, read date, percent complete and
 * executor), wrapped in the generic request result so it travels together with the shared Error
 * member.
 */
using System;
using SelroLia.DOCs.Common;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    public class ChangeTaskStatusResult
    {
        [DataMember(Order = 1, EmitDefaultValue = false)]
        virtual public TaskStatus Status { get; set; }
        [DataMember(Order = 2, EmitDefaultValue = false)]
        virtual public DateTime? ReadDate { get; set; }
        [DataMember(Order = 3, EmitDefaultValue = false)]
        virtual public int PercentComplete { get; set; }
        [DataMember(Order = 4, EmitDefaultValue = false)]
        virtual public TaskExecutor Executor { get; set; }
    }

    /// <summary>
    /// This closed subclass is the type RequestResult lists among its known types, so it can be
    /// serialized where RequestResult is declared.
    /// </summary>
    [DataContract]
    public class ChangeTaskStatusRequestResult : RequestResult<ChangeTaskStatusResult>
    {
    }
}
