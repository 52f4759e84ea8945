/*
 * Chooses between Windows and server authentication; Windows is the zero default.
 */
namespace SelroLia.DOCs.ServerProfiler.Common.Contracts
{
    public enum AuthorizationMode
    {
        Windows = 0,
        Server = 1,
    }
}
