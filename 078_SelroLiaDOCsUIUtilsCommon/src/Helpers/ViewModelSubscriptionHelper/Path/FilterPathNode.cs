/*
 * Path node whose Repeat kind must carry a nested FilterPropertyPath, which the constructor
 * enforces. SetElemenType returns a new node instead of changing this one. ToString shows the
 * nested path for Repeat nodes and the element type's name otherwise.
 */
using System;

namespace SelroLia.DOCs.UI.Utils.Common.Helpers.ViewModelSubscriptionHelper.Path
{
	public class FilterPathNode : PathNodeBase<FilterPathNode>
	{
		public FilterPathNode(
			PathNodeType nodeType,
			string propertyName,
			Type elemenType,
			FilterPropertyPath path)
			: base(
				nodeType,
				propertyName,
				elemenType)
		{
			Path = path;

			if (nodeType == PathNodeType.Repeat &&
				path == null)
			{
				throw new NullReferenceException();
			}
		}

		public FilterPropertyPath Path { get; }

		public override FilterPathNode SetElemenType(
			Type type)
		{
			return new FilterPathNode(
				NodeType,
				PropertyName,
				type,
				Path);
		}

		public override string ToString()
		{
			if (NodeType != PathNodeType.Repeat)
			{
				return ElemenType.Name;
			}

			return Path.ToString();
		}
	}
}
