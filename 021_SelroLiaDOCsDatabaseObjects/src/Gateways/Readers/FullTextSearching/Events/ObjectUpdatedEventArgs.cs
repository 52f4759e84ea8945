/*
 * Event data for a changed reference object: its id, version, class and group, plus the ids of the
 * updated parameters. CreateFrom builds it from a ReferenceDataObject, and the constructor rejects
 * a null parameter list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events
{
	public class ObjectUpdatedEventArgs : IGatewayEventArgs
	{
		public static ObjectUpdatedEventArgs CreateFrom(ReferenceDataObject objectData)
		{
			var objectId = objectData.Key.Id;
			var version = objectData.Version;
			var classId = objectData.ClassId;
			var groupId = objectData.GroupId;
			// Parameter ids keep the object's order. When the object has no parameter collection
			// an empty array is used, so the constructor's null check is not triggered.
			var parameters = objectData.Parameters?.Select(t => t.ParameterId).ToArray()
							?? Array.Empty<Int32>();

			return new ObjectUpdatedEventArgs(objectId, version, classId, groupId, parameters);
		}

		public ObjectUpdatedEventArgs(Int32 objectId, Int32 objectVersion, Int32 classId, Int32 referenceGroupId,
			IReadOnlyCollection<Int32> updatedParameters)
		{
			ObjectId = objectId;
			ObjectVersion = objectVersion;
			ClassId = classId;
			ReferenceGroupId = referenceGroupId;
			UpdatedParameters = updatedParameters ?? throw new ArgumentNullException(nameof(updatedParameters));
		}

		public Int32 ObjectId { get; }

		public Int32 ObjectVersion { get; }

		public Int32 ClassId { get; }

		public Int32 ReferenceGroupId { get; }


		public IReadOnlyCollection<Int32> UpdatedParameters { get; }
	}
}
