using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events
{
	/// <summary>
	/// Событие, связанное с операцией отмены редактирования объектов ссылочного справочника
	/// </summary>
	public class ObjectUndoCheckedOutEventArgs : DesktopObjectOperationEventArgs
	{
		/// <summary>
		/// Published when checkout is undone for objects of one directory, so the index can drop
		/// edited state.
		/// </summary>
		public ObjectUndoCheckedOutEventArgs(Int32 referenceGroupId, IReadOnlyCollection<Int32> objectIds)
			: base(referenceGroupId, objectIds)
		{
		}
	}
}
