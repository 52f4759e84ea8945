using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events
{
	/// <summary>
	/// Событие, связанное с операцией размещения объектов ссылочного справочника
	/// </summary>
	public class ObjectCheckedInEventArgs : DesktopObjectOperationEventArgs
	{
		/// <summary>
		/// Published after objects of one directory are checked in; ids are those objects.
		/// </summary>
		public ObjectCheckedInEventArgs(Int32 referenceGroupId, IReadOnlyCollection<Int32> objectIds)
			: base(referenceGroupId, objectIds)
		{
		}
	}
}
