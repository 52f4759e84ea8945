namespace SelroLia.DOCs.Common
{
    public enum CommunicationMode
    {
        /// <summary>
        /// WCF is zero, so a default or unset setting selects WCF.
        /// </summary>
        WCF = 0,
        GRPC = 1,
        // Web transports; ServiceManager has no library for Http and TCPOverHTTP11 (it refuses them),
        // HttpNet it carries over gRPC.
        Http = 2,
        HttpNet = 3,
        TCPOverHTTP11 = 4
    }
}
