/*
 * Orders revision names level by level in the rule's sorted order, using each level's own
 * comparer. The first level that differs decides the result.
 */
using System.Collections.Generic;

namespace SelroLia.DOCs.Model.References.Revisions
{
	class RevisionNameComparer : IComparer<RevisionName>
	{
		public int Compare(RevisionName x, RevisionName y)
		{
			foreach (RevisionLevelObject levelObject in x.NamingRule.SortedRevisionLevels)
			{
				// Both names must be valid parses under the same rule, or the dictionary lookup
				// throws.
				string levelValueX = x.LevelValues[levelObject];
				string levelValueY = y.LevelValues[levelObject];
				int compareResult = levelObject.Compare(levelValueX, levelValueY);
				if (compareResult != 0)
					return compareResult;
			}
			return 0;
		}
	}
}
