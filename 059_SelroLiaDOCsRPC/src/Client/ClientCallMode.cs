namespace SelroLia.DOCs.RPC.Client
{
    /// <summary>
    /// Which part of a call a (linked) client call context belongs to.
    /// </summary>
    public enum ClientCallMode
    {
        Operation,
        Initiate,
        Request,
        Response,
    }
}
