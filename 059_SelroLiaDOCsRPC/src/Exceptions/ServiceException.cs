/*
 * Adds no members beyond the standard Exception constructors, so RPC failures such as
 * ServiceAuthorizationException share one catch point.
 */
using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.RPC.Exceptions
{
    /// <summary>
    /// Base of the exceptions raised by the RPC layer.
    /// </summary>
    [Serializable]
    public class ServiceException : Exception
    {
        public ServiceException()
        {
        }

        public ServiceException(string message) : base(message)
        {
        }

        public ServiceException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Restores the message and inner exception when a serialized instance is read back;
        /// derived types chain here.
        /// </summary>
        protected ServiceException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
