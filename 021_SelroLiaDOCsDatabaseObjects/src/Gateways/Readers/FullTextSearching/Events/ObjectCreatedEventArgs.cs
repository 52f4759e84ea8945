/*
 * Fixed event data for a newly created reference object: its id, version, class and reference
 * group, set once in the constructor and exposed through get-only properties.
 */
using System;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events
{
	public class ObjectCreatedEventArgs : IGatewayEventArgs
	{
		public ObjectCreatedEventArgs(Int32 objectId, Int32 objectVersion, Int32 classId, Int32 referenceGroupId)
		{
			ObjectId = objectId;
			ObjectVersion = objectVersion;
			ClassId = classId;
			ReferenceGroupId = referenceGroupId;
		}

		public Int32 ObjectId { get; }

		public Int32 ObjectVersion { get; }

		public Int32 ClassId { get; }

		public Int32 ReferenceGroupId { get; }
	}
}
