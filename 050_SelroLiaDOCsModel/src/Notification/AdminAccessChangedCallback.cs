/*
 * Parameterless notification callback for changes to admin access.
 */
namespace SelroLia.DOCs.Model.Notification
{
	public delegate void AdminAccessChangedCallback();
}
