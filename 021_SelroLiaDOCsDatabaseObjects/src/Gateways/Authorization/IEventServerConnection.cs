/*
 * Exposes one check, IsConnecting, which takes a password and returns a bool.
 */
namespace SelroLia.DOCs.DatabaseObjects.Gateways.Authorization
{
    public interface IEventServerConnection
    {
        bool IsConnecting(string password);
    }
}
