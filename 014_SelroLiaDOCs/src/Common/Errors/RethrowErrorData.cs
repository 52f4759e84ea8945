using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.Errors
{
	/// <summary>
	/// Error detail of a server call that failed with an unexpected exception: the text of that
	/// exception, which the client throws again as the inner exception.
	/// </summary>
	[DataContract]
	public class RethrowErrorData : ErrorData
	{
		public RethrowErrorData()
		{
		}

		public RethrowErrorData(string message)
		{
			Message = message;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Message { get; set; }
	}
}
