/*
 * Declares another void handler type with the same single ActionEventArgs parameter.
 */
namespace SelroLia.DOCs.ServerSetup.Actions
{
	public delegate void ActionFailedEventHandler(ActionEventArgs args);
}
