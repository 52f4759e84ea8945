namespace SelroLia.DOCs.Common
{
    public enum CommunicationMode
    {
        /// <summary>
        /// WCF is zero, so a default or unset setting selects WCF.
        /// </summary>
        WCF = 0,
        GRPC = 1
    }
}
