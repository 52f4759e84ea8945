/*
 * Callback for dialog closing. Because closeDialog is passed by ref, the handler can change the
 * caller's flag.
 */
namespace SelroLia.DOCs.Model.Macros.ObjectModel
{
	public delegate void ClosingEventHandler(bool okButtonClicked, ref bool closeDialog);
}
