/*
 * Collection result whose items are TaskExecutor records; it adds no members.
 */
using System.Runtime.Serialization;
using SelroLia.DOCs.Common;

namespace SelroLia.DOCs.Data.Mail;

[DataContract]
public class TaskExecutorCollectionResult : CollectionRequestResult<TaskExecutor>
{
}
