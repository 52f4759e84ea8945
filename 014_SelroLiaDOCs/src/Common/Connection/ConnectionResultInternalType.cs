/*
 * Internal outcome codes of a connection attempt; zero is Unknown, one Success.
 */
namespace SelroLia.DOCs.Common.Connection
{
    internal enum ConnectionResultInternalType
    {
        Unknown = 0,
        Success = 1,
        ServerNotFound = 2,
        AuthorizationError = 3,
        ServerError = 4,
        LicenseError = 5,
        ConcurrencyError = 6
    }
}
