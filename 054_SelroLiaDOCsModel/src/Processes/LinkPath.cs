/*
 * A reference path that can also act as a comparer, ordering paths by their hash codes.
 */
using System;
using System.Collections.Generic;

using SelroLia.DOCs.Model;
using SelroLia.DOCs.Model.Processes;
using SelroLia.DOCs.Model.Search.Path;

namespace SelroLia.DOCs.Model.Processes
{
	public class LinkPath : ReferencePath, IComparer<LinkPath>
	{
		public LinkPath() { }

		public LinkPath(ReferencePath source)
			: base(source)
		{
		}

		#region IComparer<LinkPath> Members
		public int Compare(LinkPath x, LinkPath y)
		{
			// Nulls sort last: two nulls compare equal, and a null x is greater than any non-null
			// y.
			if (x == null)
			{
				if (y == null)
					return 0;
				return 1;
			}
			if (y == null)
				return -1;

			return x.GetHashCode().CompareTo(y.GetHashCode());
		}
		#endregion
	}
}
