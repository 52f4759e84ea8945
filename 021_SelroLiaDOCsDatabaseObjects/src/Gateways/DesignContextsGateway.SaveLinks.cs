/*
 * Helpers of the design-context gateway that store hierarchy links and reference objects. The link
 * methods give each link a conflict state of Deleted or Changed and pass the original and
 * replacement ids to ReplaceOriginal or UpdateOriginal. The object and link-batch methods hand
 * their work to ReferenceGateway and ComplexHierarchyReferenceGateway.
 */
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Data;
using SelroLia.DOCs.Database;

namespace SelroLia.DOCs.DatabaseObjects.Gateways
{
	public partial class DesignContextsGateway : Gateway
	{
		/// <summary>
		/// Each tuple pairs a design-context link with the id of the original it replaces; the
		/// original id goes first to ReplaceOriginal.
		/// </summary>
		private void SaveSubstitutedLinks(List<(HierarchyLinkData Link, int SubstitutedOriginal)> tuples, List<ObjectDesignContextId> designContexts)
		{
			if (designContexts.IsNullOrEmpty())
			{
				return;
			}

			foreach (var (change, substitutedOriginal) in tuples)
			{
				var designState = change.DeletedInDesignContext ? ConflictWithOriginal.Deleted : ConflictWithOriginal.Changed;
				ReplaceOriginal(substitutedOriginal, change.Id, designContexts, designState);
			}
		}

		/// <summary>
		/// Unlike SaveSubstitutedLinks, there is no guard on design contexts here, so every tuple
		/// is processed.
		/// </summary>
		private void SaveModifiedLinks(List<(HierarchyLinkData Link, int SubstitutedOriginal)> tuples)
		{
			foreach (var (change, substitutedOriginal) in tuples)
			{
				var designState = change.DeletedInDesignContext ? ConflictWithOriginal.Deleted : ConflictWithOriginal.Changed;
				UpdateOriginal(substitutedOriginal, change.Id, designState);
			}
		}

		private void SaveHierarchyLinks(ICollection<HierarchyLinkData> links)
		{
			if (links.IsNullOrEmpty())
			{
				return;
			}

			ComplexHierarchyReferenceGateway.SaveLinks(links, false, true);
		}

		private void SaveOriginalLinkToDesignContextLink(HierarchyLinkData change, List<ObjectDesignContextId> designContexts)
		{
			if (designContexts.IsNullOrEmpty())
			{
				return;
			}

			var updatingId = change.SubstitutedLinkId;
			// A SubstitutedLinkId of 0 means no replacing link exists, so the state is Deleted;
			// for example, 42 gives Changed. Here change.Id is passed first, the reverse of the
			// order used in SaveSubstitutedLinks.
			var designState = updatingId == 0 ? ConflictWithOriginal.Deleted : ConflictWithOriginal.Changed;

			ReplaceOriginal(change.Id, updatingId, designContexts, designState);
		}


		/// <summary>
		/// Сохраняет замещаемые объекты.
		/// </summary>
		private void SaveChangedObjects(ICollection<ReferenceDataObject> savingObjects)
		{
			if (savingObjects.IsNullOrEmpty())
			{
				return;
			}

			// This changes the passed objects themselves, setting each one back to Normal before
			// it is written.
			savingObjects.ForEach(o => o.State = ReferenceDataObject.States.Normal);

			ReferenceGateway.UpdateRecords(new ReferenceDataObjectCollection(savingObjects));
		}

		/// <summary>
		/// Удаляет объекты, созданные в целевом контексте.
		/// </summary>
		private void DeleteCreated(List<ReferenceDataObject> deletingObjects)
		{
			if (deletingObjects.IsNullOrEmpty())
			{
				return;
			}

			// Only the key ids are sent to DeleteRecords, so other object fields play no part.
			ReferenceGateway.DeleteRecords(deletingObjects.Select(c => c.Key.Id).ToArray(), true);
		}

		private enum CopyMoveOperationType
		{
			Move = 0,

			Copy = 1,
		}
	}
}
