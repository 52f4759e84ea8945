/*
 * Internal delegate for events that pass DependencyChangedArgs along with the sender.
 */
namespace SelroLia.DOCs.Model.Types
{
    internal delegate void DependencyChangedEventHandler(object sender, DependencyChangedArgs args);
}
