namespace SelroLia.DOCs.RPC.Generator
{
    /// <summary>
    /// Where the reader of a service description (ServiceData) is: the using lines, the service
    /// header, a service attribute line, the operations, and the end of the service.
    /// </summary>
    internal enum ServiceParts
    {
        Usings,
        Service,
        ServiceLine,
        Operation,
        EndService,
    }
}
