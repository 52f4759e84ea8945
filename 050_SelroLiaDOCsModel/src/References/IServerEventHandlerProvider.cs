/*
 * Gives access to the server event handler of this object.
 */
using SelroLia.DOCs.Model.Notification.ServerEventHandlers;

namespace SelroLia.DOCs.Model.References
{
    public interface IServerEventHandlerProvider
    {
        ServerEventHandler ServerEventHandler { get; }
    }
}
