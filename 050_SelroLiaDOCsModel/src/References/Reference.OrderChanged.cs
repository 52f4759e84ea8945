using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References
{
	public partial class Reference
	{
		/// <summary>
		/// Called after the server renumbered objects of the reference; each pair holds an object's
		/// order before the change and the loaded object (which carries its new order). Every such
		/// object raises its moved event; references whose data depend on the order extend this.
		/// </summary>
		protected virtual void OnObjectOrderChanged(IEnumerable<KeyValuePair<int, ReferenceObject>> objectsWithOldOrders)
		{
			foreach (KeyValuePair<int, ReferenceObject> changed in objectsWithOldOrders)
				changed.Value.RaiseMoved(changed.Key);
		}
	}
}
