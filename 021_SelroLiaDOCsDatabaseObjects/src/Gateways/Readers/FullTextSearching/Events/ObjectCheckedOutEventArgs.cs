using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events
{
	/// <summary>
	/// Событие, связанное с операцией выдачи объектов ссылочного справочника
	/// </summary>
	public class ObjectCheckedOutEventArgs : DesktopObjectOperationEventArgs
	{
		/// <summary>
		/// Published after objects of one directory are checked out; ids are those objects.
		/// </summary>
		public ObjectCheckedOutEventArgs(Int32 referenceGroupId, IReadOnlyCollection<Int32> objectIds)
			: base(referenceGroupId, objectIds)
		{
		}
	}
}
