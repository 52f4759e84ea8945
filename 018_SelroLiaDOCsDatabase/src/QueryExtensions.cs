/*
 * Moves the recursive CTE queries of one select builder into another. Any query whose table name,
 * once its parentheses are removed, already appears in the target is skipped. The source list is
 * then emptied.
 */
using System;
using System.Collections.Generic;
using SelroLia.DOCs.Common;
using SelroLia.DOCs.Common.Extensions;
using SelroLia.DOCs.Database.Select;

namespace SelroLia.DOCs.Database
{
	internal static class QueryExtensions
	{
		public static void MoveRecursiveQueriesTo(this SelectQueryBuilder sourceQuery, SelectQueryBuilder targetQuery)
		{
			if (sourceQuery == null)
			{
				throw new ArgumentNullException(nameof(sourceQuery));
			}

			if (targetQuery == null)
			{
				throw new ArgumentNullException(nameof(targetQuery));
			}

			sourceQuery.RecursiveQueries.MoveRecursiveQueriesTo(targetQuery.RecursiveQueries);
		}

		private static void MoveRecursiveQueriesTo(this CteMultiQueriesBuilder sourceCteMultiQuery,
			CteMultiQueriesBuilder targetCteMultiQuery)
		{
			List<CTEQueryBuilder> recursiveQueries = sourceCteMultiQuery?.RecursiveQueries;

			if (recursiveQueries.IsNullOrEmpty())
			{
				return;
			}

			foreach (CTEQueryBuilder recursiveQuery in recursiveQueries)
			{
				string recursiveQueryCteName = recursiveQuery.Table.RemoveParentheses();
				// Names are compared with ordinal String.Equals after RemoveParentheses, so
				// "(Tree)" and "Tree" count as the same CTE.
				if (targetCteMultiQuery.RecursiveQueries.Find(
					    x => String.Equals(x.Table.RemoveParentheses(), recursiveQueryCteName)) == null)
				{
					targetCteMultiQuery.AddCteQuery(recursiveQuery);
				}
			}

			// The source list is cleared even of entries skipped as duplicates, so those are
			// dropped rather than left in the source.
			recursiveQueries.Clear();
		}
	}
}
