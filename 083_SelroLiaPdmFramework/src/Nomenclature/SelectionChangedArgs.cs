/*
 * Event data for a selection change: the selected items, the links to their parents and the
 * reason, all fixed in the constructor.
 */
using System.Collections.Generic;

namespace SelroLia.PdmFramework.Nomenclature
{
	public class SelectionChangedArgs<TItem>
	{
		/// <summary>
		/// Stores the sequences as given, with no copy and no null check, so a lazy sequence is
		/// evaluated again each time it is enumerated.
		/// </summary>
		public SelectionChangedArgs(IEnumerable<TItem> items, IEnumerable<SelroLia.PdmFramework.Structure.IReferenceLink> linksToParents, SelectionReason reason)
		{
			this.SelectedItems = items;
			this.LinksToParents = linksToParents;
			this.Reason = reason;
		}

		public IEnumerable<TItem> SelectedItems
		{
			get;
			private set;
		}

		public IEnumerable<SelroLia.PdmFramework.Structure.IReferenceLink> LinksToParents
		{
			get;
			private set;
		}

		public SelectionReason Reason
		{
			get;
			private set;
		}
	}
}
