/*
 * Pairs a composition object with the hierarchy link that reaches it; when built from a link,
 * Object is that link's child, otherwise Link stays null.
 */
using SelroLia.Model.Technology.Common.Interfaces;

namespace SelroLia.Model.Technology.AssemblyNodeSupporting
{
	public class AssemblyNodeInfo : IAssemblyNodeInfo
	{
		public AssemblyNodeInfo(ICompositionObject compositionObject)
		{
			Object = compositionObject;
		}

		public AssemblyNodeInfo(IComplexHierarchyLink link)
		{
			Link = link;
			Object = Link.Child;
		}

		public IComplexHierarchyLink Link { get; }

		public ICompositionObject Object { get; }
	}
}
