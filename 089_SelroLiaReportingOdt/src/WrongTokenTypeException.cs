/*
 * Defines an exception that carries a message and can wrap the exception that caused it.
 */
using System;

namespace SelroLia.Reporting.Odt
{
    public class WrongTokenTypeException : Exception
    {
        public WrongTokenTypeException(string message) : base(message)
        {
        }

        /// <summary>
        /// Passing the cause to the base keeps it reachable as InnerException.
        /// </summary>
        public WrongTokenTypeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
