/*
 * Compares a previous and a current list of child reference descriptions and reports which
 * children were added and which were deleted. ChildDiff runs two independent passes: one keeps
 * current items missing from the previous list, the other keeps previous items missing from the
 * current list. Both passes keep the order of the list they scan. Each membership check is a
 * linear search, so the cost grows with the product of the two list sizes.
 */
using System.Collections.Generic;
using System.Linq;
using SelroLia.DOCs.DatabaseObjects.Logging.Objects.Database;

namespace SelroLia.DOCs.DatabaseObjects.Logging
{
	internal static class ChildObjectsDiff
	{
		public static void ChildDiff(
			List<ReferenceObjectDescription> prevChild,
			List<ReferenceObjectDescription> currentChild,
			out List<ReferenceObjectDescription> addedChild,
			out List<ReferenceObjectDescription> deletedChild)
		{
			addedChild = GetAddedChild(prevChild, currentChild);
			deletedChild = GetDeletedChild(prevChild, currentChild);
		}

		private static List<ReferenceObjectDescription> GetAddedChild(
			List<ReferenceObjectDescription> prevChild,
			List<ReferenceObjectDescription> currentChild)
		{
			var addedChild = new List<ReferenceObjectDescription>();

			foreach (var currChild in currentChild)
			{
				if (!ChildExistsInList(currChild, prevChild))
				{
					addedChild.Add(currChild);
				}
			}

			return addedChild;
		}

		private static List<ReferenceObjectDescription> GetDeletedChild(
			List<ReferenceObjectDescription> prevChild,
			List<ReferenceObjectDescription> currentChild)
		{
			var deletedChild = new List<ReferenceObjectDescription>();

			foreach (var pChild in prevChild)
			{
				if (!ChildExistsInList(pChild, currentChild))
				{
					deletedChild.Add(pChild);
				}
			}

			return deletedChild;
		}

		private static bool ChildExistsInList(ReferenceObjectDescription child, List<ReferenceObjectDescription> childList)
		{
			// Children are matched only by ObjectDescription.Guid. A child whose other fields
			// changed but whose Guid stayed the same is reported as neither added nor deleted.
			return childList.Any(checkedInList => checkedInList.ObjectDescription.Guid == child.ObjectDescription.Guid);
		}
	}
}
