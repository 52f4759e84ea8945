/*
 * Event data listing the Guid ids of deleted parameter groups; a null list makes the constructor
 * throw ArgumentNullException.
 */
using System;
using System.Collections.Generic;

namespace SelroLia.DOCs.DatabaseObjects.Gateways.Readers.FullTextSearching.Events
{
	public class ParameterGroupsDeletedEventArgs : IGatewayEventArgs
	{
		public ParameterGroupsDeletedEventArgs(IReadOnlyCollection<Guid> deletedGroupIds)
		{
			DeletedGroupIds = deletedGroupIds ?? throw new ArgumentNullException(nameof(deletedGroupIds));
		}

		public IReadOnlyCollection<Guid> DeletedGroupIds { get; }
	}
}
