using System.Runtime.Serialization;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Errors;

namespace SelroLia.DOCs.RPC.Errors
{
	/// <summary>
	/// Error detail of a call whose session is gone: the message says why ("Session not found" or
	/// the session-expired fault name) and KeepAlive whether the client may keep its connection.
	/// </summary>
	[DataContract]
	public class SessionErrorData : ErrorData
	{
		public SessionErrorData()
		{
		}

		public SessionErrorData(string message, bool keepAlive)
		{
			Message = message;
			KeepAlive = keepAlive;
		}

		[DataMember(Order = 1, EmitDefaultValue = false)]
		public virtual string Message { get; set; }

		[DataMember(Order = 2, EmitDefaultValue = false)]
		public virtual bool KeepAlive { get; set; }
	}
}
