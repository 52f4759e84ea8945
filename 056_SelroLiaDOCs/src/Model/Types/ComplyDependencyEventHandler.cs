/*
 * Delegate for events that pass ComplyDependencyEventArgs along with the sender.
 */
namespace SelroLia.DOCs.Model.Types
{
    public delegate void ComplyDependencyEventHandler(object sender, ComplyDependencyEventArgs args);
}
