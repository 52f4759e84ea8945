/*
 * Callback that receives a reference id, an object id and a client view as ints.
 */
namespace SelroLia.DOCs.Model.Notification
{
	public delegate void ObjectCreatedCallback(int referenceId, int objectId, int clientView);
}
