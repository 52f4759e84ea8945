/*
 * Carries an authorization fault through the RPC exception hierarchy, so handlers that catch
 * ServiceException catch it too; it adds no state of its own.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.RPC.Exceptions
{
    /// <summary>
    /// The server refused the caller's credentials (a transport authorization fault).
    /// </summary>
    [Serializable]
    public class ServiceAuthorizationException : ServiceException
    {
        /// <summary>
        /// A null inner exception gives a null message, and Exception then reports its default
        /// text.
        /// </summary>
        public ServiceAuthorizationException(Exception innerException)
            : base(innerException?.Message, innerException)
        {
        }

        public ServiceAuthorizationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        protected ServiceAuthorizationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
