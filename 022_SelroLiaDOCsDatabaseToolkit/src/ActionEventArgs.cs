/*
 * Three callback signatures for completed, failed and running actions, each receiving an
 * ActionEventArgs.
 */
namespace SelroLia.DOCs.DatabaseToolkit
{
    public delegate void ActionCompletedEventHandler(ActionEventArgs args);
    public delegate void ActionFailedEventHandler(ActionEventArgs args);
    public delegate void RunningActionEventHandler(ActionEventArgs args);
}
