/*
 * An internal, serializable exception type that adds no state of its own, passing an optional
 * message and inner cause to System.Exception.
 */
namespace SelroLia.DOCs.FullTextSearch.Domain.Services.Searching
{
    [System.Serializable]
    class ConnectionFailedException : System.Exception
    {
        public ConnectionFailedException() { }
        public ConnectionFailedException(string message) : base(message) { }
        public ConnectionFailedException(string message, System.Exception innerException) : base(message, innerException) { }
    }
}
