namespace SelroLia.DOCs.RPC.Services
{
    /// <summary>
    /// How messages of a service are transferred. None means not set; Default leaves the choice
    /// to the transport.
    /// </summary>
    public enum TransferMode
    {
        None,
        Default,
        Buffered,
        Streamed,
        StreamedRequest,
        StreamedResponse,
        /// <summary>Streamed in both directions; the same as Streamed.</summary>
        StreamedRequestStreamedResponse = Streamed,
    }
}
