using System;
using System.Runtime.Serialization;

namespace SelroLia.DOCs.Common.Exceptions
{
    /// <summary>
    /// The data structure (classes, parameter groups, stages...) does not hold what an import or
    /// an operation refers to.
    /// </summary>
    [Serializable]
    public class InvalidStructureException : Exception
    {
        public InvalidStructureException( string message ) : base(message)
        {
        }

        public InvalidStructureException( string message, Exception innerException ) : base(message, innerException)
        {
        }

        protected InvalidStructureException( SerializationInfo info, StreamingContext context ) : base(info, context)
        {
        }
    }
}
