using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.Exceptions
{
    /// <summary>
    /// An unexpected exception of a server call, thrown again on the client with the server's
    /// text of it (<see cref="Errors.RethrowErrorData"/>).
    /// </summary>
    [Serializable]
    public class RethrowException : Exception
    {
        public RethrowException( string message, Exception innerException ) : base(message, innerException)
        {
        }

        protected RethrowException( SerializationInfo info, StreamingContext context ) : base(info, context)
        {
        }
    }
}
