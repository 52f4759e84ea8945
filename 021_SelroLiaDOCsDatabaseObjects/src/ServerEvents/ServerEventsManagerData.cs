/*
 * Carries data between the event managers: ProcessedEventInfo describes one raised-events row for
 * CreateQuery to insert or update. ChangedReferenceData bundles a change's parameters with its
 * added and deleted links.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Data;

namespace SelroLia.DOCs.DatabaseObjects.ServerEvents
{
	internal class ProcessedEventInfo
	{
		public bool UpdateIfExist;

		public int HandlerId;

		public int ObjectId;

		public DateTime? Date;

		public List<ChangedLinkInfo> ChangedLinks;
	}

	internal class ChangedReferenceData
	{
		public List<Data.Parameter> Parameters { get; set; }

		public List<GroupObjects<int>> AddedLinks { get; set; }

		public List<GroupObjects<int>> DeletedLinks { get; set; }
	}
}
