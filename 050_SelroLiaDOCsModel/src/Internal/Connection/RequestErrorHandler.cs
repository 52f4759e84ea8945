namespace SelroLia.DOCs.Model.Internal.Connection
{
    /// <summary>
    /// Handles a request error and returns a bool to its caller.
    /// </summary>
    public delegate bool RequestErrorHandler(SelroLia.DOCs.Common.IRequestResultError error);

}
