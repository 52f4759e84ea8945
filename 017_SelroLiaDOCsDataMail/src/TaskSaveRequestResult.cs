/*
 * Request result carrying a TaskSaveResult, adding nothing to RequestResult.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail;

[DataContract]
public class TaskSaveRequestResult : RequestResult<TaskSaveResult>
{
}
