/*
 * Declares a handler type that takes an ActionEventArgs and returns nothing.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	public delegate void ActionCompletedEventHandler(ActionEventArgs args);
}
