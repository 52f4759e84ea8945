/*
 * Defines the result and error types that the file service contract returns. RequestResult holds
 * only an optional error. Generic subclasses add either a single Value or a list of Objects, and
 * four closed types fix those for storages, file properties, booleans and AuthInfo.
 * RequestResultError carries a RequestErrorCode with a list of ErrorData and can render both as a
 * text message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using SelroLia.DOCs.AuthenticationService.Contract;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.FileServer.Contract
{
	[DataContract]
	[KnownType("GetKnownTypes")]
	public class RequestResult : IRequestResult
	{
		/// <summary>
		/// Named by the KnownType attribute, so these four subclasses can be deserialized where a
		/// RequestResult is declared, such as the return of CheckVersion.
		/// </summary>
		private static IEnumerable<Type> GetKnownTypes()
		{
			yield return typeof(StoragesRequestResult);
			yield return typeof(FilePropertiesRequestResult);
			yield return typeof(BooleanRequestResult);
			yield return typeof(AuthInfoRequestResult);
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual RequestResultError Error { get; set; }

		IRequestResultError IRequestResult.Error => Error;
	}

	[DataContract]
	public abstract class RequestResult<T> : RequestResult
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual T Value { get; set; }
	}

	[DataContract]
	public abstract class CollectionRequestResult<T> : RequestResult
	{
		[DataMember(Order = 100, EmitDefaultValue = false)]
		public virtual List<T> Objects { get; set; }
	}

	[DataContract]
	public class StoragesRequestResult : CollectionRequestResult<string> { }

	[DataContract]
	public class FilePropertiesRequestResult : RequestResult<FileProperties> { }

	[DataContract]
	public class BooleanRequestResult : RequestResult<bool> { }

	[DataContract]
	public class AuthInfoRequestResult : RequestResult<AuthInfo> { }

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
			Data = new List<ErrorData>{ new StringErrorData(data) };
		}

		public RequestResultError(RequestErrorCode code, int data)
		{
			Code = code;
			Data = new List<ErrorData>{ new IntegerErrorData(data) };
		}

		public RequestResultError(RequestErrorCode code, params ErrorData[] data)
		{
			Code = code;

			// Data stays null when IsNullOrEmpty holds, and GetErrorMessage then prints only the
			// code line.
			if(!data.IsNullOrEmpty())
				Data = data.ToList();
		}

		/// <summary>
		/// Wraps an exception as an Internal error whose Data holds the method name first and the
		/// exception second.
		/// </summary>
		public RequestResultError(string requestMethod, Exception e)
		{
			Code = RequestErrorCode.Internal;
			Data = new List<ErrorData>
			{
				new StringErrorData(requestMethod),
				new InternalErrorData(e),
			};
        }

        /// <summary>
        /// Builds one line for the code and one line per data item, numbered from 0. For example,
        /// an error from the exception constructor gives three lines: the code, data #0 with the
        /// method name, and data #1 with the exception.
        /// </summary>
        public string GetErrorMessage()
        {
            var messageBuilder = new System.Text.StringBuilder();

            messageBuilder.AppendLine("Request error code: " + Code.EnumToString());

            AppendDataToMessage(messageBuilder);

            return messageBuilder.ToString();
        }

        private void AppendDataToMessage(System.Text.StringBuilder messageBuilder)
        {
            if (Data == null)
                return;

            for (var i = 0; i < Data.Count; i++)
            {
                messageBuilder.AppendLine(string.Format("Error data #{0}: {1}", i,
                    Common.Converters.ObjectToStringConverter.Convert(Data[i])));
            }
        }

        [DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual RequestErrorCode Code { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual List<ErrorData> Data { get; set; }

		/// <summary>
		/// Explicit interface members: Code is the enum cast to int, no error counts as a database
		/// error, and only Internal counts as an internal error.
		/// </summary>
		int IRequestResultError.Code => (int)Code;
		bool IRequestResultError.IsDatabaseError => false;
		bool IRequestResultError.IsInternalError => Code == RequestErrorCode.Internal;
	}
}
