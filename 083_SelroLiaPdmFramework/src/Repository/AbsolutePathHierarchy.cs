/*
 * A tree node pairing one AbsolutePath with a child list that starts empty; callers build the tree
 * by adding to Children.
 */
using System.Collections.Generic;

namespace SelroLia.PdmFramework.Repository
{
	public class AbsolutePathHierarchy
	{
		public AbsolutePathHierarchy(AbsolutePath absolutePath)
		{
			AbsolutePath = absolutePath;
			Children = new List<AbsolutePathHierarchy>();
		}

		public AbsolutePath AbsolutePath { get; }

		public List<AbsolutePathHierarchy> Children { get; }
	}
}
