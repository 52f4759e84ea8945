/*
 * Another internal serializable exception with no added state, whose three constructors mirror the
 * standard Exception ones and forward the message and cause unchanged.
 */
namespace SelroLia.DOCs.FullTextSearch.Infastructure.Elasticsearch.Files
{
    [System.Serializable]
    class HttpMaxContentLengthExceededException : System.Exception
    {
        public HttpMaxContentLengthExceededException()
        {
        }

        public HttpMaxContentLengthExceededException(string message) : base(message)
        {
        }

        public HttpMaxContentLengthExceededException(string message, System.Exception innerException) : base(message, innerException)
        {
        }
    }
}
