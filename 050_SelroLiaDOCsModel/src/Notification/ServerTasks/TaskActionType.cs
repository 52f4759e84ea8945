/*
 * Kinds of action a server task can carry: macros, a message or a system action.
 */
namespace SelroLia.DOCs.Model.Notification.ServerTasks
{
    public enum TaskActionType
    {
        Macros, Message, System
    }
}
