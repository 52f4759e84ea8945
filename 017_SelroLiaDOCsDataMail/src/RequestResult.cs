/*
 * Defines the response shapes shared by mail requests: a base result with an optional error,
 * generic forms holding one value or a list of objects, small closed subclasses for common value
 * and list types, and the error type itself. The base registers the concrete result types through
 * GetKnownTypes so DataContractSerializer can carry them where RequestResult is declared. An error
 * holds a code plus a list of ErrorData items built by its constructors, and GetErrorMessage turns
 * them into readable lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.DataSerializers;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Common.Converters;
using SelroLia.DOCs.Common.Errors;

namespace SelroLia.DOCs.Data.Mail
{
    [DataContract]
    [KnownType("GetKnownTypes")]
    public class RequestResult : IRequestResult
    {
        static private IEnumerable<Type> GetKnownTypes()
        {
            yield return typeof(MessagesRequestResult);
            yield return typeof(TasksRequestResult);
            yield return typeof(DeleteUnusedMessagesResult);
            yield return typeof(MailFolderUidsResult);
            yield return typeof(MessageRequestResult);
            yield return typeof(MessageCountRequestResult);
            yield return typeof(MessageSaveRequestResult);
            yield return typeof(BooleanRequestResult);
            yield return typeof(Int32RequestResult);
            yield return typeof(StringRequestResult);
            yield return typeof(GuidKeyRequestResult);
            yield return typeof(ChangeTaskStatusRequestResult);
            yield return typeof(TaskRequestResult);
            yield return typeof(TaskSaveRequestResult);
            yield return typeof(AttachmentCollectionResult);
            yield return typeof(MessageCollectionResult);
            yield return typeof(MailAccountCollectionResult);
            yield return typeof(MailFolderCollectionResult);
            yield return typeof(MailRuleCollectionResult);
            yield return typeof(TaskCollectionResult);
            yield return typeof(TaskExecutorCollectionResult);
            yield return typeof(MailCategoryCollectionRequestResult);
            yield return typeof(MailAccessInfoCollectionRequestResult);
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        virtual public RequestResultError Error { get; set; }

        /// <summary>
        /// Exposes the error through the interface type; it returns null when Error is unset.
        /// </summary>
        IRequestResultError IRequestResult.Error { get { return Error; } }
    }

    /// <summary>
    /// Value uses Order 100, so it comes after the inherited Error, which has Order 1.
    /// </summary>
    [DataContract]
    public abstract class RequestResult<T> : RequestResult
    {
        [DataMember(Order = 100, EmitDefaultValue = false)]
        virtual public T Value { get; set; }
    }

    /// <summary>
    /// Objects also uses Order 100, after Error; a null list is left out of the output.
    /// </summary>
    [DataContract]
    public abstract class CollectionRequestResult<T> : RequestResult
    {
        [DataMember(Order = 100, EmitDefaultValue = false)]
        virtual public List<T> Objects { get; set; }
    }

    [DataContract]
    public class BooleanRequestResult : RequestResult<bool>
    {
    }

    [DataContract]
    public class Int32RequestResult : RequestResult<int>
    {
    }

    [DataContract]
    public class StringRequestResult : RequestResult<string>
    {
    }

    [DataContract]
    public class GuidKeyRequestResult : RequestResult<GuidKey>
    {
    }

    [DataContract]
    public class MailCategoryCollectionRequestResult : CollectionRequestResult<MailCategory>
    {
    }

    [DataContract]
    public class MailAccessInfoCollectionRequestResult : CollectionRequestResult<MailAccessInfo>
    {
    }

    [DataContract]
    public class RequestResultError : IRequestResultError
    {
        public RequestResultError(RequestErrorCode code)
        {
            Code = code;
        }

        public RequestResultError(RequestErrorCode code, string data)
        {
            Code = code;
            Data = new List<ErrorData>() { new StringErrorData(data) };
        }

        public RequestResultError(RequestErrorCode code, int data)
        {
            Code = code;
            Data = new List<ErrorData>() { new IntegerErrorData(data) };
        }

        /// <summary>
        /// Data stays null when no items are passed, so a code-only error is serialized without a
        /// Data element. A call with a single string or int selects the more specific constructors
        /// above.
        /// </summary>
        public RequestResultError(RequestErrorCode code, params ErrorData[] data)
        {
            Code = code;
            if(data != null && data.Length > 0)
                Data = data.ToList();
        }

        /// <summary>
        /// Stores four items with method first, then message, query and database error type, so
        /// Data[1] holds the message and Data[2] the query, the reverse of the parameter order.
        /// </summary>
        public RequestResultError(string requestMethod, string query, string errorMessage, DatabaseErrorType databaseErrorType)
        {
            Code = RequestErrorCode.Database;
            Data = new List<ErrorData>() { new StringErrorData(requestMethod), new StringErrorData(errorMessage), new StringErrorData(query), new DatabaseErrorData(databaseErrorType) };
        }

        /// <summary>
        /// Stores the method name first and the exception, wrapped as InternalErrorData, second.
        /// </summary>
        public RequestResultError(string requestMethod, Exception e)
        {
            Code = RequestErrorCode.Internal;
            Data = new List<ErrorData>() { new StringErrorData(requestMethod), new InternalErrorData(e) };
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
        virtual public RequestErrorCode Code { get; set; }
        [DataMember(Order = 2, EmitDefaultValue = false)]
        virtual public List<ErrorData> Data { get; set; }

        /// <summary>
        /// Builds multi-line text: the code line first, then one line per data item. Example: a
        /// Database error gives five lines, with its items numbered #0 to #3.
        /// </summary>
        public string GetErrorMessage()
        {
            StringBuilder messageBuilder = new StringBuilder();
            messageBuilder.AppendLine("Request error code: " + Code.EnumToString());
            AppendDataToMessage(messageBuilder);
            return messageBuilder.ToString();
        }

        /// <summary>
        /// Adds nothing when Data is null; item numbers start at 0.
        /// </summary>
        private void AppendDataToMessage(StringBuilder messageBuilder)
        {
            if (Data == null)
                return;

            for (int i = 0; i < Data.Count; i++)
                messageBuilder.AppendLine(string.Format("Error data #{0}: {1}", i, ObjectToStringConverter.Convert(Data[i])));
        }

        /// <summary>
        /// The interface sees the code as its integer enum value, and the two flags below are
        /// derived from Code alone.
        /// </summary>
        int IRequestResultError.Code { get { return (int)Code; } }

        bool IRequestResultError.IsDatabaseError { get { return Code == RequestErrorCode.Database; } }
        bool IRequestResultError.IsInternalError { get { return Code == RequestErrorCode.Internal; } }
    }
}
