/*
 * Names the three kinds of item a server event can come from.
 */
namespace SelroLia.DOCs.Model.Notification.ServerEventHandlers
{
    public enum EventSource
    {
        Reference,
        Folder,
        Object
    }
}
