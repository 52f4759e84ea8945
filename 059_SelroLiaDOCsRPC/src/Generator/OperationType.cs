namespace SelroLia.DOCs.RPC.Generator
{
    /// <summary>
    /// Kind of a service operation, as found on the client type (ClientStructure) or the service
    /// contract (OperationData).
    /// </summary>
    public enum OperationType
    {
        /// <summary>One request, one response.</summary>
        Unary,
        /// <summary>The client writes a stream of items, the server answers once.</summary>
        ClientStreaming,
        /// <summary>The server answers with a stream of items (ResponseReader).</summary>
        ServerStreaming,
        /// <summary>Both sides stream items.</summary>
        DuplexStreaming,
        /// <summary>Server-to-client notification (an event on the client).</summary>
        Notify,
        /// <summary>Server-to-client call that the client answers.</summary>
        Feedback,
        /// <summary>Feedback whose client handler runs asynchronously: carried as feedback, the kind the
        /// transports build and the server's feedback writer sends.</summary>
        AsyncFeedback = Feedback,
        /// <summary>The request carries a Stream.</summary>
        RequestMessage,
        /// <summary>The response carries a Stream (Message).</summary>
        ResponseMessage,
        /// <summary>Both request and response carry a Stream.</summary>
        DuplexMessage,
    }
}
